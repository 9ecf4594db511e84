/*
 * Shows a pull-to-refresh list of player QR codes, fetched from the API when online and saved
 * locally on success, or loaded from local storage when offline or when the API status is not
 * "OK". A refresh runs on appearing only while App.Self.IsReload is set, and each completed
 * refresh clears that flag. Tapping an entry stores its package uuid on App.Self and navigates to
 * the home page.
 */
using System;
using PelriMex.data;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrcodesPage : AContentPage
    {
        public QrcodesPage()
        {
            InitializeComponent();
            // Starts in the refreshing state so the spinner shows until OnRefresh finishes and
            // turns it off.
            mListView.IsRefreshing = true;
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
            get
            {
                return new Command(async () =>
                {
                    await OnRefresh();
                });
            }
        }

        private async System.Threading.Tasks.Task OnRefresh()
        {
            mListView.IsRefreshing = true;
            AQrcodesResponse ret = null;
            if (App.Self.IsOffline)
            {
                ret = AQrcodesResponse.Load();
            }
            else
            {
                ret = await AApi.Self.Qrcodes();
                // Any status other than "OK" falls back to saved data, so only a successful fetch
                // is saved.
                if (ret.status == "OK")
                {
                    ret.Save();
                }
                else
                {
                    AUtil.Toast("QRコードを取得できませんでした。オフラインデータを表示します。" + ret.message, false);
                    ret = AQrcodesResponse.Load();
                }
            }
            if (ret != null)
            {
                mListView.ItemsSource = ret.data?.playerQrcodes;
                // The empty label shows when the data, the list or its items are missing, even
                // though ItemsSource may be null.
                mLabelNoItems.IsVisible = ret.data == null || ret.data.playerQrcodes == null || ret.data.playerQrcodes.Count == 0;
            }
            else {
                mLabelNoItems.IsVisible = true;
            }
            mListView.IsRefreshing = false;
            App.Self.IsReload = false;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is AQrcodesResponse.PlayerQrcode entity)
            {
                App.Self.PackageUuid = entity.qrcode.package.uuid;
                await App.Self.CurrentMainPage.NavigateToHome();
            }
        }
    }
}
