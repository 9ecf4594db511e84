/*
 * Lists the locally stored packages so the user can reorder them or delete checked ones. OnRefresh
 * loads packages into mItems, the collection the list view shows, and tapping a row toggles its
 * check mark. OnClickDelete asks for confirmation and sends the checked package IDs to the server.
 * On success it deletes their content folders, strips their contents from playlists, and rebuilds
 * the list from the server's reply. When the page disappears, the current row order is saved and
 * App.Self.IsReload is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.page.viewModel;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemovePage : AContentPage
    {
        /// <summary>
        /// Backing collection for the list view. It is replaced, not cleared, on refresh and after
        /// deletion, so every replacement must be reassigned to mListView.ItemsSource.
        /// </summary>
        ObservableCollection<PackageViewModel> mItems = new ObservableCollection<PackageViewModel>();

        public RemovePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await OnRefresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            // Collects package IDs in on-screen order, so any moves made with the up and down
            // buttons are saved.
            List<string> sorts = new List<string>();
            foreach (var item in mItems)
            {
                sorts.Add(item.package.uuid);
            }
            App.Self.DataMngr.SaveSort(sorts);
            // Flags that package data changed, so other pages can reload; OnRefresh clears this
            // flag again.
            App.Self.IsReload = true;
        }

        public Command RefreshItems
        {
            get
            {
                // Each read of the property builds a new Command that reruns OnRefresh.
                return new Command(async () =>
                {
                    await OnRefresh();
                });
            }
        }

        protected ObservableCollection<PackageViewModel> CreateViewModel(ObservableCollection<PackageData> packages)
        {
            ObservableCollection<PackageViewModel> ovm = new ObservableCollection<PackageViewModel>();
            if (packages != null)
            {
                foreach (var item in packages)
                {
                    ovm.Add(new PackageViewModel(item));
                }
            }
            return ovm;
        }

        public async void OnClickDelete(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The button stays disabled until the dialog is answered and any deletion finishes; it
            // is re-enabled at the end either way.
            btn.IsEnabled = false;
            if (await PopupControl.OkCancelAlert("パッケージ削除", "選択したパッケージを削除しますか？削除したパッケージは購入したものでも復元することはできません。", "OK", "キャンセル"))
            {
                mListView.IsRefreshing = true;
                ObservableCollection<string> uuids = new ObservableCollection<string>();
                foreach (var item in mItems)
                {
                    if (item.IsChecked)
                    {
                        uuids.Add(item.package.uuid);
                    }
                }

                // Only checked rows are sent; with none checked, the call gets an empty
                // collection.
                var res = await AApi.Self.Remove(uuids);
                if (res.status == "OK")
                {
                    foreach (var item in mItems)
                    {
                        if (item.IsChecked)
                        {
                            foreach (var cItem in item.package.contents)
                            {
                                // Content folders are deleted recursively, and only after the
                                // server reports OK, so a failed request leaves local files in
                                // place.
                                if (System.IO.Directory.Exists(cItem.base_path))
                                {
                                    System.IO.Directory.Delete(cItem.base_path, true);
                                }
                            }
                        }
                    }

                    // Must run before mItems is replaced below, because it reads the IsChecked
                    // flags of the current rows.
                    await RemoveFromPlaylist();

                    await PopupControl.InfoAlert("削除", "パッケージ削除しました。");

                    // The list is rebuilt from the package set returned by the removal call rather
                    // than reloaded from local data, in the order the rows had on screen.
                    var order = mItems.Select(i => i.package.uuid).ToList();
                    // Packages missing from the old order get index -1 and sort first. For
                    // example, old order [A,B,C] and reply [C,X,A] give indices 2,-1,0, so the
                    // rows become X, A, C.
                    mItems = CreateViewModel(new ObservableCollection<PackageData>(res.data.packages.OrderBy(p => order.IndexOf(p.uuid))));
                    mListView.ItemsSource = mItems;
                }
                else
                {
                    await PopupControl.WarningAlert("削除", "パッケージ削除に失敗しました。" + res.message);
                }
                mListView.IsRefreshing = false;
            }
            btn.IsEnabled = true;
        }

        public async Task OnRefresh()
        {
            // The list is emptied before the await so old rows are not shown while packages load.
            mItems = new ObservableCollection<PackageViewModel>();
            mListView.ItemsSource = mItems;

            var packages = await App.Self.DataMngr.LoadPackages();

            if(packages != null && packages.Count > 0)
            {
                // Inside this branch the count is above zero, so this hides the no-items label.
                mLabelNoItems.IsVisible = (packages == null || packages.Count == 0);
                mItems = CreateViewModel(packages);
            }
            else
            {
                mLabelNoItems.IsVisible = true;
            }
            mListView.ItemsSource = mItems;
            mListView.IsRefreshing = false;


            App.Self.IsReload = false;
        }


        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var row = e.Item as PackageViewModel;
            if(row != null)
            {
                row.IsChecked = !row.IsChecked;
            }
        }

        async Task RemoveFromPlaylist()
        {
            APlaylistsResponse pres = null;
            // When offline, playlists come from stored data instead of the server.
            if (App.Self.IsOffline)
            {
                pres = APlaylistsResponse.Load();
            }
            else
            {
                pres = await AApi.Self.Playlists();
            }

            ObservableCollection<PlaylistData> tgt = new ObservableCollection<PlaylistData>();

            foreach (var playlist in pres.data.playlists)
            {
                foreach (var item in mItems)
                {
                    if (item.IsChecked)
                    {
                        foreach (var content in item.package.contents)
                        {
                            // Removes every entry whose uuid matches any content of a checked
                            // package, and records the playlist once by id.
                            var contents = playlist.data.contents.Where(c => c.uuid == content.uuid).ToArray();
                            if(contents != null)
                            {
                                foreach (var tg in contents)
                                {
                                    playlist.data.contents.Remove(tg);
                                }
                                if(tgt.FirstOrDefault(p => p.id == playlist.id) == null)
                                {
                                    tgt.Add(playlist);
                                }
                            }
                        }
                    }
                }

                // This check runs once per playlist, and tgt is never cleared, so each pass sends
                // every playlist collected so far.
                if(tgt.Count > 0)
                {
                    var res = await AApi.Self.PlaylistUpdateBatch(tgt);

                    if (res.status != "OK")
                    {
                        // A failed playlist update only shows a toast; the package deletion has
                        // already happened.
                        AUtil.Toast("プレイリストの更新に失敗しました。" + res.message, false);
                    }
                    App.Self.IsReload = true;
                }
            }
        }

        void OnClickUp(object sender, EventArgs e)
        {
            var row = (sender as Button).BindingContext as PackageViewModel;
            if(row != null)
            {
                int index = mItems.IndexOf(row);
                // Moving the first row up does nothing. Otherwise Move raises a collection change,
                // so the list view reorders without a reload.
                if (index - 1 >= 0)
                {
                    mItems.Move(index, index - 1);
                }
            }
        }

        void OnClickDown(object sender, EventArgs e)
        {
            var row = (sender as Button).BindingContext as PackageViewModel;
            if (row != null)
            {
                int index = mItems.IndexOf(row);
                // Moving the last row down does nothing, because index + 1 would equal the count.
                if (index + 1 < mItems.Count)
                {
                    mItems.Move(index, index + 1);
                }
            }
        }
    }
}
