/*
 * Lists content items that pass a download-and-play check; tapping one appends it to the given
 * playlist's contents and goes back a page. OnRefresh runs each time the page appears and from the
 * pull-to-refresh command. It binds a new collection, awaits the check for each candidate, and
 * then stops the refresh indicator and clears the app-wide reload flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.util;


namespace PelriMex.page.playlist
{
    /// <summary>
    /// プレイリストのコンテンツをリストアップして表示する
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickupContentPage : AContentPage
    {
        // 表示データ
        protected ObservableCollection<ContentData> mItems;

        /// <summary>
        /// Playlist that receives the tapped item in OnItemSelected.
        /// </summary>
        protected PlaylistData mPlaylist;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PickupContentPage(PlaylistData playlist)
        {
            // Xamlファイル初期化
            InitializeComponent();

            mPlaylist = playlist;

        }

        /// <summary>
        /// ページ描画時に呼び出される
        /// リストを更新する
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            ALog.Debug("call appearing");

            await OnRefresh();
        }

        public async Task OnRefresh()
        {
            // A fresh collection is bound first, so old rows are cleared before the awaited checks
            // below; this refresh fills its own collection, not one a later refresh made.
            var items = mItems = new ObservableCollection<ContentData>();
            this.mListView.ItemsSource = mItems;

            var list = App.Self.DataMngr.GetContents(true, false);
            // The no-items label depends only on what GetContents returns, so it is shown just
            // when that is null or empty.
            if( list != null && list.Count > 0 )
            {
                this.mLabelNoItems.IsVisible = false;
                foreach (var item in list)
                {
                    // Checks are awaited one at a time, and the collection is already bound, so
                    // rows appear in the list as each item passes.
                    if (await App.Self.DataMngr.IsDownloadAndPlay(item.uuid, false))
                    {
                        items.Add(item);
                    }
                }
            } else {
                this.mLabelNoItems.IsVisible = true;
            }

            this.mListView.ItemsSource = mItems;
            // Ends the pull-to-refresh spinner for both callers, the command and OnAppearing.
            this.mListView.IsRefreshing = false;
            App.Self.IsReload = false;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ContentData;
            // SelectedItem can be null or a non-ContentData object, and the cast plus this check
            // ignore both cases.
            if (item != null)
            {
                this.mPlaylist.data.contents.Add( item );
                App.Self.BackPage();
            }
        }

        // リストが引っ張られた時に呼び出されるコマンド
        public Command RefreshItems
        {
            get
            {
                // The getter builds a new Command every time it is read.
                return new Command( async () => {
                    ALog.Debug( "call command" );
                    await OnRefresh();
                });
            }
        }
    }
}
