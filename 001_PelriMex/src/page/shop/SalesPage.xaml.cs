/*
 * Shows a paged, searchable list of sale packages fetched from the web API. The search modal, the
 * sort popup and the clear action each set the name, genre or sort filter, reset the page and the
 * list, then call OnRefresh. OnRefresh appends the fetched page and updates the toolbar labels.
 * Scrolling to the last row loads the next page while fewer items are held than the reported
 * total. mIsModalSearch lets OnAppearing tell a fresh appearance from a return from a page this
 * class pushed.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page.shop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesPage : AContentPage
    {
        // [START member]
        protected string mName;

        protected string mGenre;

        protected SortData mSort;

        /// <summary>
        /// Zero-based page index sent to the API. Every filter change resets it to 0 and clears
        /// mSales, so rows from different queries never mix.
        /// </summary>
        protected int mPage = 0;

        protected int mTotal = 0;

        /// <summary>
        /// Set before the detail or search page is pushed, so the OnAppearing that follows their
        /// return skips opening search again.
        /// </summary>
        protected bool mIsModalSearch;
        // [END member]

        // [START collection]
        protected ObservableCollection<SortData> SORTS = new ObservableCollection<SortData>()
        {
            new SortData() { name = "新しい順", sortBy = "updated_at", sortDesc = true },
            new SortData() { name = "古い順", sortBy = "updated_at", sortDesc = false },
            new SortData() { name = "価格高い順", sortBy = "points", sortDesc = true },
            new SortData() { name = "価格低い順", sortBy = "points", sortDesc = false },
        };

        protected ObservableCollection<PackageData> mSales = new ObservableCollection<PackageData>();
        // [END collection]

        public SalesPage()
        {
            InitializeComponent();
        }


        #region Life Cycle
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // On a fresh appearance the search modal opens at once. When returning from a pushed
            // page, the flag is consumed instead.
            if (!this.mIsModalSearch)
            {
                this.OnClickSearch(null, null);
            }
            else
            {
                this.mIsModalSearch = false;
            }
        }
        #endregion

        #region List Cycle
        /// <summary>
        /// Refreshコマンドをコール
        /// </summary>
        public Command RefreshItems => new Command(async () =>
        {
            ALog.Debug("call command");
            this.mPage = 0;
            this.mSales.Clear();
            await this.OnRefresh();
        });

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // With a total of 45 and 40 items held, showing the 40th row requests the next page.
            // Once all 45 are held, no more requests are made.
            if (this.mSales.Last() == e.Item && this.mSales.Count < this.mTotal)
            {
                // ページング
                this.mPage++;
                await this.OnRefresh();
            }
        }
        #endregion

        public async Task OnRefresh()
        {
            // リフレッシュ中
            this.mListView.IsRefreshing = true;

            // 販売リストをWEBから取得する
            TagData tag = null;
            ASalesResponse response = await AApi.Self.Sales(this.mPage, tag, this.mSort, this.mGenre, this.mName);
            if (response.status == "OK" && response.data?.packages != null)
            {
                this.mLabelNoItems.IsVisible = response.data.packages.Count == 0;
                this.mTotal = response.data.total;
                foreach (PackageData package in response.data.packages)
                {
                    // Skips any package whose uuid is already listed, so a page that is fetched
                    // twice adds no duplicate rows.
                    if (this.mSales.FirstOrDefault(s => s.uuid == package.uuid) == null)
                    {
                        //販売記事を追加
                        this.mSales.Add(package);
                    }
                }
            }
            // Visibility follows the accumulated list rather than the latest page, so an empty
            // later page doesn't hide rows already shown.
            if (this.mSales.Count == 0)
            {
                this.mLabelNoItems.IsVisible = true;
            }
            else
            {
                this.mLabelNoItems.IsVisible = false;
            }

            // ツールバー表示
            this.mLayoutSearch.IsVisible = !string.IsNullOrEmpty(this.mName) || !string.IsNullOrEmpty(this.mGenre) || this.mSort != null;
            this.mLabelName.IsVisible = !string.IsNullOrEmpty(this.mName);
            this.mLabelGenre.IsVisible = !string.IsNullOrEmpty(this.mGenre);
            this.mLabelSort.IsVisible = this.mSort != null;
            this.mLabelName.Text = "名前：" + this.mName;
            this.mLabelGenre.Text = "ジャンル：" + this.mGenre;
            this.mLabelSort.Text = "ソート：" + this.mSort?.name;

            // 販売一覧を表示
            this.mListView.ItemsSource = this.mSales;

            // リフレッシュ完了
            this.mListView.IsRefreshing = false;

            // 完了
            App.Self.IsReload = false;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PackageData package = e.SelectedItem as PackageData;
            if (package != null)
            {
                // 販売記事の詳細画面を表示する
                this.mIsModalSearch = true;
                SalePage page = new SalePage(package);
                App.Self.CurrentMainPage.Push(page);
            }
            // Clearing the selection lets the same row be tapped again later.
            this.mListView.SelectedItem = null;
        }

        private async void OnClickSearch(object sender, EventArgs e)
        {
            this.mIsModalSearch = true;
            SearchPage page = new SearchPage();
            // Name and genre are read once the modal disappears. The current sort is kept, and the
            // list restarts from page 0.
            page.Disappearing += (s2, e2) =>
            {
                this.mName = page.Name;
                this.mGenre = page.GetGenre();
                this.mPage = 0;
                this.mSales.Clear();
                this.OnRefresh();
            };
            await App.Self.CurrentMainPage.Navigation.PushModalAsync(page);
        }

        private void OnClickSearchClear(object sender, EventArgs e)
        {
            // Clears all three filters, so the toolbar hides and the unfiltered first page loads.
            this.mSort = null;
            this.mName = null;
            this.mGenre = null;
            this.mPage = 0;
            this.mSales.Clear();
            this.OnRefresh();
        }

        private async void OnClickSort(object sender, EventArgs e)
        {
            // The chosen SORTS entry (update time or points, descending or ascending) replaces the
            // current sort, and the list is rebuilt from page 0.
            this.mSort = await PopupControl.ChoiceAlert<SortData>("並び替え", "name", this.SORTS);
            this.mPage = 0;
            this.mSales.Clear();
            this.OnRefresh();
        }
    }
}
