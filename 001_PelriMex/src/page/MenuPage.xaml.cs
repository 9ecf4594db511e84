/*
 * Builds the side menu's entries and keeps the list's selection and expand state in step with the
 * app's current page. The constructor fills the list, binds it to the list view and selects the
 * first entry. When the selection changes, an entry with children expands itself and collapses the
 * others. Any other entry asks the current main page to navigate to its page type, passing its
 * Args. The expand command and the two SetCurrentPage methods work by setting SelectedItem and the
 * entries' IsSelected and IsExpanded flags.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.data;
using PelriMex.page.shop;
using PelriMex.page.playlist;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// The order of entries here is the order they are shown in; SetCurrentPageIndex finds
        /// entries by Id, not by position.
        /// </summary>
        List<HomeMenuItem> menuItems;

        public MenuPage()
        {
            InitializeComponent();

            menuItems = new List<HomeMenuItem>
            {
                new() { Id = MenuItemType.Home, Title = "DMVホーム" , ClassType = typeof(HomePage) },
                new() { Id = MenuItemType.Notifications, Title = "お知らせ" , ClassType = typeof( NotificationsPage ) },
                new() { Id = MenuItemType.Shop, Title = "ショップ" , ClassType = typeof( SalesPage ) },
                new() { Id = MenuItemType.UrlReader, Title = "URL読込" , ClassType = typeof( UrlReaderPage ) },
                new() { Id = MenuItemType.Qrcodes, Title = "訪問履歴" , ClassType = typeof( QrcodesPage ) },
                new() { Id = MenuItemType.Playlists, Title = "プレイリスト", ClassType = typeof( PlaylistsPage ) } ,
            };
            // The removal entry goes between Playlists and Contacts only when user data exists and
            // api_level is above 1; otherwise the list is one entry shorter.
            if (App.Self.UserData!=null&&App.Self.UserData.api_level > 1)
                menuItems.Add(new() { Id = MenuItemType.Remove, Title = "パッケージ削除・並び替え", ClassType = typeof(RemovePage) });

            menuItems.Add( new() { Id = MenuItemType.Contacts, Title = "お問い合わせ" , ClassType = typeof( ContactsPage ) });
            // Terms carries a single false as Args, which OnItemSelected hands to NavigateFromMenu
            // along with the page type.
            menuItems.Add(new() { Id = MenuItemType.Terms, Title = "利用規約", ClassType = typeof(TermsPage), Args = new object[] { false } });
            menuItems.Add(new() { Id = MenuItemType.Move, Title = "お引越し", ClassType = typeof(MovePage) });
            menuItems.Add(new() { Id = MenuItemType.Moving, Title = "引継ぎ", ClassType = typeof(MovingPage) });
            menuItems.Add(new() { Id = MenuItemType.Settings, Title = "設定", ClassType = typeof(SettingsPage) });
            menuItems.Add(new() { Id = MenuItemType.Help, Title = "ヘルプ", ClassType = typeof(HelpPage) });
            menuItems.Add( new() { Id = MenuItemType.About, Title = "ABOUT", ClassType = typeof(AboutPage) });

            mListViewMenu.ItemsSource = menuItems;

            // Starts with the Home entry selected.
            mListViewMenu.SelectedItem = menuItems[0];
        }

        /// <summary>
        /// Last entry handled by OnExpandItem, null until the first expand.
        /// </summary>
        HomeMenuItem mPrevItem;

        public Command<HomeMenuItem> ExpandItem
        {
            // Each read of the property builds a new command that forwards to OnExpandItem.
            get => new Command<HomeMenuItem>((item) => OnExpandItem(item));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Compares the index with the enum value of each Id; the first match wins, and an index
        /// with no match leaves the selection unchanged.
        /// </summary>
        public void SetCurrentPageIndex(int index)
        {
            foreach( var item in menuItems ) {
                if ( index == (int)item.Id ) {
                    mListViewMenu.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on the simple type name, so every entry whose page type has a different name
        /// gets IsSelected cleared.
        /// </summary>
        public void SetCurrentPageName(string name)
        {
            foreach( var item in menuItems ) {
                if ( item.ClassType != null && item.ClassType.Name == name ) {
                    mListViewMenu.SelectedItem = item;
                    item.IsSelected = true;
                }
                else {
                    item.IsSelected = false;
                }
            }
        }

        void OnExpandItem(HomeMenuItem item)
        {
            // Tapping the same entry twice flips its IsExpanded back. Tapping a different entry
            // flips the previous one and clears its IsSelected.
            if ( mPrevItem == item ) {
                item.IsExpanded = !item.IsExpanded;
            }
            else {
                if ( mPrevItem != null ) {
                    mPrevItem.IsExpanded = !mPrevItem.IsExpanded;
                    mPrevItem.IsSelected = false;
                }
                item.IsExpanded = !item.IsExpanded;
            }
            mPrevItem = item;
            mListViewMenu.SelectedItem = item;
            item.IsSelected = true;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = mListViewMenu.SelectedItem as HomeMenuItem;
            if ( item == null ) {
                return;
            }

            // メニューが子メニューを持つ場合
            if ( item.Children.Count > 0 ) {
                // Matches by Title, and this branch only changes expand state without navigating.
                foreach( HomeMenuItem mi in mListViewMenu.ItemsSource ) {
                    if ( mi.Title == item.Title ) mi.IsExpanded = true;
                    else mi.IsExpanded = false;
                }
            }
            else {
                // Navigation is skipped while there is no current main page.
                if ( App.Self.CurrentMainPage != null )
                    await App.Self.CurrentMainPage.NavigateFromMenu( item.ClassType, item.Args );
            }
        }

        async void OnClickAppendPoints(object sender, EventArgs e)
        {
            // Shows ProductsPage modally on the current main page's navigation stack.
            await App.Self.CurrentMainPage.Navigation.PushModalAsync( new ProductsPage() );
        }
    }
}
