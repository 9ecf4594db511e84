/*
 * Shows one playlist's contents, lets the user reorder, add, delete and play them, and sends the
 * playlist through AApi when the page is left. Every handler edits the same mPlaylist contents
 * collection that OnAppearing binds to the list view, so reorders and removals apply to the
 * playlist object itself. updatePlaylist, called from OnDisappearing, persists those edits. Play
 * builds a PlayData list from the playlist and opens it at the selected position.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.util;
using PelriMex.data;

namespace PelriMex.page.playlist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistDetailPage : AContentPage
    {
        /// <summary>
        /// The playlist shown and edited here; it is the same object the caller passed in, so edits
        /// are visible to anything else holding it.
        /// </summary>
        protected PlaylistData mPlaylist;

        //----------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="playlist"></param>
        //----------------------------------------
        public PlaylistDetailPage(PlaylistData playlist)
        {
            InitializeComponent();

            mPlaylist = playlist;
        }

        //----------------------------------------
        /// <summary>
        /// 表示直前に呼ばれるイベント
        /// </summary>
        //----------------------------------------
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebinding on each appearance shows the current contents of mPlaylist, including
            // changes made while another page was on top, and clears any leftover selection.
            BindingContext = mPlaylist;
            mContentList.ItemsSource = mPlaylist.data.contents;
            mContentList.SelectedItem = null;
            if (mPlaylist.data.contents.Count == 0)
            {
                mLabelNoItems.IsVisible = true;
            }
            else
            {
                mLabelNoItems.IsVisible = false;
            }
        }

        //----------------------------------------
        /// <summary>
        /// 離脱する時に呼ばれるイベント
        /// </summary>
        //----------------------------------------
        protected override void OnDisappearing()
        {
            // Disappearing also happens when this page pushes the add or play page, so the update
            // is sent then as well, not only on leaving for good.
            mContentList.SelectedItem = null;
            updatePlaylist();
            base.OnDisappearing();
        }

        //----------------------------------------
        /// <summary>
        /// バックボタンを押した場合
        /// </summary>
        /// <returns></returns>
        //----------------------------------------
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected async void updatePlaylist()
        {
            // A status other than "OK" is reported with the server's message in a toast; the local
            // edits are kept either way.
            APlaylistResponse res = await AApi.Self.PlaylistUpdate(mPlaylist);
            if (res.status != "OK")
            {
                AUtil.Toast("プレイリストの更新に失敗しました。" + res.message, false);
            }
        }

        //----------------------------------------
        /// <summary>
        /// 上ボタンを押した場合
        /// </summary>
        //----------------------------------------
        private void OnClickUp(object sender, EventArgs e)
        {
            ContentData data = (sender as Button).BindingContext as ContentData;
            if (null != data)
            {
                // An item already at the top has index 0, so index - 1 is -1 and nothing moves.
                int index = mPlaylist.data.contents.IndexOf(data);
                if ((index - 1) >= 0)
                {
                    // Move reorders within the same collection bound as ItemsSource, so no
                    // rebinding is needed.
                    mPlaylist.data.contents.Move(index, index - 1);
                }
            }
        }

        //----------------------------------------
        /// <summary>
        /// 下ボタンを押した場合
        /// </summary>
        //----------------------------------------
        private void OnClickDown(object sender, EventArgs e)
        {
            ContentData data = (sender as Button).BindingContext as ContentData;
            if (null != data)
            {
                int index = mPlaylist.data.contents.IndexOf(data);
                // For the last item, index + 1 equals Count, so the move is skipped.
                if ((index + 1) < mPlaylist.data.contents.Count)
                {
                    mPlaylist.data.contents.Move(index, index + 1);
                }
            }
        }

        //----------------------------------------
        /// <summary>
        /// 再生開始ボタンを押した場合
        /// </summary>
        //----------------------------------------
        private async void OnClickPlay(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // Disabling the button while ParsePlaylist is awaited keeps repeated taps from pushing
            // several play pages.
            btn.IsEnabled = false;
            if (null != mPlaylist && 0 < mPlaylist.data.contents.Count)
            {
                // With nothing selected playback starts at the first item; if the third row is
                // selected, IndexOf gives 2 and CurrentIndex becomes 2.
                int index = 0;
                ContentData data = mContentList.SelectedItem as ContentData;
                if (null != data)
                {
                    // 選択済みのアイテムの場合
                    index = mPlaylist.data.contents.IndexOf(data);
                }

                // The data manager receives the current order before the play list is rebuilt from
                // it.
                App.Self.DataMngr.UpdatePlaylist(mPlaylist);

                // プレイリストからコンテンツ一覧を再生成
                List<PlayData> playData = await App.Self.DataMngr.ParsePlaylist(mPlaylist);

                // コンテンツを再生
                App.Self.CurrentMainPage.Push(new PlayMoviePage(playData, mPlaylist.name) { CurrentIndex = index });
            }
            else
            {
                AUtil.Toast("再生コンテンツが見つかりません。", false);
            }
            btn.IsEnabled = true;
        }

        //----------------------------------------
        /// <summary>
        /// 追加ボタンを押した場合
        /// </summary>
        //----------------------------------------
        private void OnClickAdd(object sender, EventArgs e)
        {
            // The picker gets the same playlist object, and OnAppearing rebinds its contents when
            // this page returns.
            App.Self.CurrentMainPage.Push(new PickupContentPage(mPlaylist));
        }

        //----------------------------------------
        /// <summary>
        /// 削除ボタンを押した場合
        /// </summary>
        //----------------------------------------
        private void OnClickDelete(object sender, EventArgs e)
        {
            ContentData data = mContentList.SelectedItem as ContentData;
            if (null != data)
            {
                mPlaylist.data.contents.Remove(data);
                // The empty label is updated here because OnAppearing's check runs only when the
                // page appears.
                mLabelNoItems.IsVisible = mPlaylist.data.contents.Count == 0;
            }
        }
    }
}
