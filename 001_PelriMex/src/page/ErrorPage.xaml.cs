/*
 * Shows an error page that replaces its title and message label only when given non-empty text.
 * The hardware back button becomes an OK/Cancel prompt that quits the app through the platform
 * IAssemblyInfo service when confirmed.
 */
using System;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage(string message = "", string title = "")
        {
            InitializeComponent();

            // Null or empty arguments leave whatever title and label text InitializeComponent set.
            if (!string.IsNullOrEmpty(title)) {
                Title = title;
            }

            if (!string.IsNullOrEmpty(message)) {
                mLabelMessage.Text = message;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                bool ret = await PopupControl.OkCancelAlert("アプリ終了", "アプリを終了しますか？", "OK", "キャンセル");
                if (ret) {
                    DependencyService.Get<IAssemblyInfo>().Quit();
                }
            });
            // Returning true handles the press at once, so the page is never popped; the prompt
            // appears later on the main thread.
            return true;
        }
    }
}
