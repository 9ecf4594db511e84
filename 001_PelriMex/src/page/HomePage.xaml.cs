/*
 * Shows the registered packages as an expandable list, reloading them only when App.Self.IsReload
 * is set, and then opens the package QrcodesPage asked for. OnAppearing runs OnRefresh first when
 * a reload is due and ShowPackage after it, so ShowPackage searches whatever list mItems holds at
 * that moment. Tapping a content row pushes its content page. The play button on a package gathers
 * that package's playable movie and audio contents into one playlist for PlayMoviePage.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.page.viewModel;
using PelriMex.util;

namespace PelriMex.page
{
    /// <summary>
    /// 登録済みパッケージ一覧（DMVホーム）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : AContentPage
    {
        /// <summary>
        /// Replaced as a whole by each refresh, so the list keeps its rows and their expanded state
        /// between appearances until IsReload is set again.
        /// </summary>
        ObservableCollection<PackageViewModel> mItems = new ObservableCollection<PackageViewModel>();

        public HomePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (App.Self.IsReload)
            {
                await OnRefresh();
            }
            await ShowPackage();
        }

        public Command RefreshItems
        {
            get
            {
                return new Command(async () =>
                {
                    await OnRefresh();
                });
            }
        }

        /// <summary>
        /// Packages come in the saved sort order (DataMngr.LoadPackages), offline from the saved copy.
        /// </summary>
        private async Task OnRefresh()
        {
            mListView.IsRefreshing = true;
            var packages = await App.Self.DataMngr.LoadPackages();
            // A new collection replaces the old one, which drops every earlier view model and its
            // expanded state; the ListView is then pointed at the new collection, since it still
            // holds the old one.
            mItems = new ObservableCollection<PackageViewModel>(packages.Select(p => new PackageViewModel(p)));
            mListView.ItemsSource = mItems;
            mLabelNoItems.IsVisible = mItems.Count == 0;
            mListView.IsRefreshing = false;
            // Cleared so later appearances reuse this list until something sets IsReload again.
            App.Self.IsReload = false;
        }

        /// <summary>
        /// The package QrcodesPage picked (App.PackageUuid) is opened and scrolled to, once.
        /// </summary>
        private async Task ShowPackage()
        {
            string uuid = App.Self.PackageUuid;
            if (uuid == null)
            {
                return;
            }
            // Cleared before the lookup, so a package that is not found gives one warning and
            // later appearances do not repeat it.
            App.Self.PackageUuid = null;

            var item = mItems.FirstOrDefault(p => p.uuid == uuid);
            if (item == null)
            {
                await PopupControl.WarningAlert("パッケージ", "該当のパッケージが見つかりません。");
                return;
            }
            if (!item.IsExpanded)
            {
                item.IsExpanded = true;
            }
            // The package is the group and item[0] its first row, so that row is put at the top of
            // the list without animation.
            mListView.ScrollTo(item[0], item, ScrollToPosition.Start, false);
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Placeholder rows (IsNoItem) open nothing, and neither does a content whose package
            // GetPackageFromContent cannot find, because it returns false.
            if (e.Item is ContentData content && !content.IsNoItem
                && App.Self.DataMngr.GetPackageFromContent(content.uuid, out var package, out _))
            {
                App.Self.CurrentMainPage.Push(new PackageContentPage(package, content));
            }
        }

        /// <summary>
        /// The cell's play button: every movie and audio content of the package that may be played.
        /// </summary>
        async void OnPlayPackage(object context)
        {
            var item = context as PackageViewModel;
            if (item == null)
            {
                return;
            }
            var playlist = new List<PlayData>();
            foreach (var content in item.package.contents)
            {
                // The type is tested first, so IsDownloadAndPlay is only awaited for movie and
                // audio contents, one by one in package order; a content that ParsePlayData turns
                // into null is left out.
                if ((content.type == ContentData.TYPE_MOVIE || content.type == ContentData.TYPE_AUDIO)
                    && await App.Self.DataMngr.IsDownloadAndPlay(content.uuid, false))
                {
                    var play = await App.Self.DataMngr.ParsePlayData(content);
                    if (play != null)
                    {
                        playlist.Add(play);
                    }
                }
            }
            if (playlist.Count == 0)
            {
                await PopupControl.WarningAlert("再生エラー", "再生できるコンテンツが見つかりません。");
                return;
            }
            App.Self.CurrentMainPage.Push(new PlayMoviePage(playlist, item.name));
        }
    }
}
