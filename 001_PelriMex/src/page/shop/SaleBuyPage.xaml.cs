/*
 * Shows one package in a modal page and buys it. The package given to the constructor is bound to
 * the view each time the page appears. Tapping buy shows a busy overlay and sends the package uuid
 * to the buy API. An "OK" status stores the returned data as the user uuid, confirms, closes the
 * modal and goes to the main screen; any other status or an exception shows a failure alert.
 */
using System;
using PelriMex.data;
using PelriMex.page;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page.shop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleBuyPage : AContentPage
    {
        protected PackageData mPackage;

        public SaleBuyPage(PackageData package)
        {
            InitializeComponent();

            mPackage = package;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = mPackage;
        }

        private async void OnClickBuy(object sender, EventArgs e)
        {
            // The busy overlay stays up until the API call and any alert have finished.
            mGridRunning.IsVisible = true;
            // 購入処理
            try
            {
                var response = await AApi.Self.Buy(mPackage.uuid);
                if (response.status == "OK")
                {
                    // The response data replaces the stored user uuid before the user is told the
                    // purchase is done.
                    App.Self.SetUserUuid(response.data);
                    await PopupControl.ErrorAlert("購入完了", mPackage.name + "の購入が完了しました。引き続きよろしくお願いいたします。");
                    await Navigation.PopModalAsync();
                    App.Self.ToMain(this);
                }
                else
                {
                    await PopupControl.ErrorAlert("購入失敗", mPackage.name + "の購入が失敗しました。ポイント消費されていませんので、ネットワーク環境をご確認の上、再度お試しください。");
                }
            }
            catch (Exception ex)
            {
                ALog.Error(ex.Message);
                await PopupControl.ErrorAlert("購入失敗", mPackage.name + "の購入が失敗しました。ポイント消費されていませんので、ネットワーク環境をご確認の上、再度お試しください。");
            }
            // Reached after success, a non-OK status or a caught exception, so the overlay is
            // hidden in each case.
            mGridRunning.IsVisible = false;            
        }

        private void OnClickClose(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
