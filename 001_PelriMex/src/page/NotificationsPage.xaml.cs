/*
 * Lists notifications from the server, or the saved copy when offline or when the request fails,
 * and keeps at most one entry opened by tapping. OnRefresh saves any OK response and builds the
 * whole list again from new view models. It runs on pull-to-refresh, on every theme change, and on
 * appearing only while App.Self.IsReload is set. OnExpandItem remembers the last tapped entry in
 * mPrevNotification, so that the next tap on another entry can close it.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.page.viewModel;
using PelriMex.util;

namespace PelriMex.page
{
    /// <summary>
    /// お知らせ一覧
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : AContentPage
    {
        /// <summary>
        /// The entry tapped last; it is reset by every refresh, because the rebuilt list no longer
        /// shows it.
        /// </summary>
        private NotificationViewModel mPrevNotification;

        public NotificationsPage()
        {
            InitializeComponent();

            // The title and body colours follow the theme, so the list is built again when it changes.
            Xamarin.Forms.Application.Current.RequestedThemeChanged += async (s, e) => await OnRefresh();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.Self.IsReload)
            {
                await OnRefresh();
            }
        }

        public Command RefreshItems
        {
            get => new Command(async () => await OnRefresh());
        }

        public Command<NotificationViewModel> ExpandItem
        {
            get => new Command<NotificationViewModel>(notification => OnExpandItem(notification));
        }

        /// <summary>
        /// Offline, or when the server fails, the saved copy is shown.
        /// </summary>
        private async Task OnRefresh()
        {
            mListView.IsRefreshing = true;

            ANotificationsResponse response;
            if (App.Self.IsOffline)
            {
                response = ANotificationsResponse.Load();
            }
            else
            {
                response = await AApi.Self.Notifications();
                // Only an OK response is saved, so a failed request never overwrites the last good
                // offline copy.
                if (response.status == "OK")
                {
                    response.Save();
                }
                else
                {
                    // The server's message is added to the toast, and the saved copy is then shown
                    // in place of the failed answer.
                    AUtil.Toast("お知らせ一覧を取得できませんでした。オフラインデータを使用します。" + response.message, false);
                    response = ANotificationsResponse.Load();
                }
            }

            var items = new ObservableCollection<NotificationViewModel>();
            // A null response, data or notification list all lead to an empty list and the
            // no-items label.
            if (response?.data?.notifications != null)
            {
                foreach (var notification in response.data.notifications)
                {
                    items.Add(new NotificationViewModel(notification));
                }
            }
            mListView.ItemsSource = items;
            mLabelNoItems.IsVisible = items.Count == 0;
            mPrevNotification = null;

            mListView.IsRefreshing = false;
            App.Self.IsReload = false;
        }

        /// <summary>
        /// Opens the tapped notification and closes the one opened before.
        /// </summary>
        private void OnExpandItem(NotificationViewModel notification)
        {
            // Example: tapping A opens it; tapping A again closes it; tapping B then leaves A
            // closed, opens B and remembers B.
            if (mPrevNotification == notification)
            {
                notification.IsExpanded = !notification.IsExpanded;
            }
            else
            {
                if (mPrevNotification != null && mPrevNotification.IsExpanded)
                {
                    mPrevNotification.IsExpanded = false;
                }
                notification.IsExpanded = true;
            }
            mPrevNotification = notification;
        }
    }
}
