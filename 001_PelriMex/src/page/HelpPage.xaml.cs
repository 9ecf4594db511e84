/*
 * Shows help content in a web view, loaded from the configured base URL each time the page
 * appears. Addresses containing that base URL open in the view. Any other address is cancelled and
 * handed to the system launcher, with a toast if it cannot be opened. A failed or timed-out load
 * shows a warning and returns to home.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.util;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : AContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Setting the source here rather than in the constructor reloads the help document
            // every time the page comes back into view.
            mWebView.Source = (AEnv.Self.getString("env_key_base_url", "") + "help-dmv.html");
        }

        async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            switch (e.Result) {
                case WebNavigationResult.Success:
                    break;
                case WebNavigationResult.Failure:
                case WebNavigationResult.Timeout:
                    await PopupControl.WarningAlert("ネットワークエラー", "ネットワークエラーが発生しました。ネットワーク環境をご確認の上、アプリを再起動してください。");
                    await App.Self.CurrentMainPage.NavigateToHome();
                    break;
            }
        }

        void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string baseUrl = AEnv.Self.getString("env_key_base_url", "");
            // This is a substring match anywhere in the URL, not a prefix test, so an outside link
            // whose query string carries the base URL still loads in the view.
            if (-1 == e.Url.IndexOf(baseUrl)) {
                MainThread.BeginInvokeOnMainThread(async () => {
                    try {
                        if (await Launcher.CanOpenAsync(e.Url)) {
                            await Launcher.OpenAsync(e.Url);
                        } else {
                            if (-1 != e.Url.IndexOf("mailto")) {
                                //メールアプリがない場合（iPadなど）はコピーしてもらう。
                                AUtil.Toast("メールを開けません。お手数ですが手動でメールを送付してください。", false);
                                ALog.Warning("not support url:" + e.Url);
                            } else {
                                AUtil.Toast($"{e.Url}を開くことができませんでした。", false);
                            }
                        }
                    } catch (Exception ex) {
                        ALog.Error(ex.Message);
                    }
                });
                // The navigation is cancelled right away, while the launch runs later on the main
                // thread, so the outside page never loads inside the web view.
                e.Cancel = true;
            }
        }
    }
}
