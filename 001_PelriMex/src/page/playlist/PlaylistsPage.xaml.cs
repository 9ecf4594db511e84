/*
 * Shows the user's playlists in a list view, loaded from the API or from saved offline data, and
 * lets the user create, delete, edit or play a playlist. OnRefresh is the one loading path, run by
 * OnAppearing when the app's reload flag is set and by the RefreshItems command. It replaces
 * mItems and rebinds the list view to it. The button handlers then change that same collection in
 * place, so additions and removals show without a reload. Each handler disables its button while
 * it works and enables it again at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.data;
using PelriMex.util;

namespace PelriMex.page.playlist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistsPage : AContentPage
    {
        // Member
        ObservableCollection<PlaylistData> mItems = new ObservableCollection<PlaylistData>();

        public PlaylistsPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloads only while the app-wide IsReload flag is set; OnRefresh clears it at the
            // end, so coming back to this page does not fetch again unless something sets the
            // flag.
            if (App.Self.IsReload)
            {
                ALog.Debug("call appearing");
                await OnRefresh();
            }
        }

        /// <summary>
        /// 画面更新
        /// </summary>
        public async Task OnRefresh()
        {
            // Binding an empty collection first clears the old rows while the request is running.
            mItems = new ObservableCollection<PlaylistData>();
            mListView.ItemsSource = mItems;

            APlaylistsResponse res;
            if (App.Self.IsOffline)
            {
                // In offline mode only the saved response is used; Load may give null, which the
                // check below handles.
                res = APlaylistsResponse.Load();
            }
            else
            {
                // 通信
                res = await AApi.Self.Playlists();

                if (res.status == "OK")
                {
                    // A successful response is saved so it can serve as the offline fallback
                    // later.
                    res.Save();
                }
                else
                {
                    string message = "プレイリスト一覧を取得できませんでした。" + res.message;
                    // When the request fails, the saved response is used instead, and the warning
                    // text gets a different ending depending on whether saved data was found.
                    res = APlaylistsResponse.Load();
                    if (res == null)
                    {
                        message += "ネットワーク環境をご確認ください。";
                    }
                    else
                    {
                        message += "オフラインデータを使用します。";
                    }
                    await PopupControl.WarningAlert("プレイリスト一覧", message);
                }
            }

            if (res != null)
            {
                // The empty-state label shows when data, its playlists or the list itself is
                // missing or empty.
                mLabelNoItems.IsVisible = res.data == null || res.data.playlists == null || res.data.playlists.Count == 0;
                // mItems becomes the response's own collection, so the later Add and Remove calls
                // change that object.
                mItems = res.data?.playlists ?? new ObservableCollection<PlaylistData>();    // 更新
            }
            else
            {
                mLabelNoItems.IsVisible = true;
            }
            mListView.ItemsSource = mItems;
            // Stops the pull-to-refresh spinner.
            mListView.IsRefreshing = false;

            App.Self.IsReload = false;
        }

        /// <summary>
        /// ボタン：プレイリスト新規追加
        /// </summary>
        async void OnClickAdd(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;

            // The default name is numbered from the current count plus one, so with 3 playlists
            // the new one ends in 4.
            string index = (mItems.Count + 1).ToString();
            PlaylistData playlist = new PlaylistData
            {
                name = "プレイリスト " + index
            };

            // 通信
            APlaylistResponse res = await AApi.Self.PlaylistCreate(playlist);
            // Only an OK response adds res.data to the list and opens its detail page.
            if (res.status == "OK")
            {
                // 追加
                mItems.Add(res.data);
                mLabelNoItems.IsVisible = false;

                // 詳細画面へ
                App.Self.CurrentMainPage.Push(new PlaylistDetailPage(res.data));
            }
            else
            {
                AUtil.Toast("プレイリストを追加できませんでした。" + res.message, false);
            }

            btn.IsEnabled = true;
        }

        /// <summary>
        /// ボタン：削除
        /// </summary>
        async void OnClickDelete(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;

            // Delete acts on the list view's selected item, while edit and play take the playlist
            // bound to the pressed button.
            PlaylistData playlist = mListView.SelectedItem as PlaylistData;
            if (playlist != null)
            {
                // 通信
                AResponse res = await AApi.Self.PlaylistDelete(playlist);
                if (res.status == "OK")
                {
                    // 削除
                    mItems.Remove(playlist);

                    // Removing the last playlist brings back the empty-state label.
                    if (mItems.Count == 0)
                    {
                        mLabelNoItems.IsVisible = true;
                    }

                    AUtil.Toast("プレイリストを削除しました。", false);
                }
                else
                {
                    AUtil.Toast("プレイリストの削除に失敗しました。" + res.message, false);
                }
            }
            else
            {
                AUtil.Toast("プレイリストを選択してください。", false);
            }

            btn.IsEnabled = true;
        }

        /// <summary>
        /// ボタン：編集
        /// </summary>
        void OnClickEdit(object sender, EventArgs e)
        {
            (sender as Button).IsEnabled = false;

            Button btn = sender as Button;
            // The button's BindingContext is the row's PlaylistData.
            PlaylistData playlist = btn.BindingContext as PlaylistData;
            if (playlist != null)
            {
                // UpdatePlaylist is called before the detail page is pushed.
                App.Self.DataMngr.UpdatePlaylist(playlist);
                App.Self.CurrentMainPage.Push(new PlaylistDetailPage(playlist));
            }
            else
            {
                AUtil.Toast("編集するプレイリストが見つかりません。", false);
            }

            btn.IsEnabled = true;
        }

        /// <summary>
        /// ボタン：再生
        /// </summary>
        async void OnClickPlay(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;

            PlaylistData playlist = btn.BindingContext as PlaylistData;
            // Playing needs at least one entry in playlist.data.contents; otherwise only a toast
            // is shown.
            if (playlist != null && playlist.data.contents.Count > 0)
            {
                App.Self.DataMngr.UpdatePlaylist(playlist);

                // 再生リストへ変換
                List<PlayData> playList = await App.Self.DataMngr.ParsePlaylist(playlist);

                // プレイヤー画面へ
                App.Self.CurrentMainPage.Push(new PlayMoviePage(playList, playlist.name));
            }
            else
            {
                AUtil.Toast("再生コンテンツが見つかりません。", false);
            }

            btn.IsEnabled = true;
        }

        // IsRefreshingの実装からのコール
        public Command RefreshItems
        {
            get
            {
                // Each read of this property builds a new Command that runs OnRefresh.
                return new Command(
                    async () =>
                    {
                        ALog.Debug("call command");
                        await OnRefresh();
                    });
            }
        }
    }
}
