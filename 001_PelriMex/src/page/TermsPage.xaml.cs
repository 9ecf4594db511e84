/*
 * Loads the terms page, built from the stored base URL plus "terms", into a web view and enables
 * the accept button only after a successful load. Accepting stores a flag under the key in
 * App.Self.TermsUrl and then calls App.Self.Auth. A failed load disables both buttons, warns the
 * user, then quits or returns home.
 */
using System;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsPage : AContentPage
    {
        public bool IsRegister { get; set; } = true;
        
        public TermsPage(bool isCheck = true)
        {
            InitializeComponent();
            // isCheck also picks the load-failure path: visible means quit, hidden means go home.
            mLayoutCheck.IsVisible = isCheck;

            mWebView.Source = AEnv.Self.getString("env_key_base_url", "") + "terms";
        }

        private async void OnClickOk(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // Kept disabled while Auth is awaited so repeated taps can't start a second call.
            btn.IsEnabled = false;
            AEnv.Self.setBoolean(App.Self.TermsUrl, true);
            await App.Self.Auth(this, IsRegister);
            btn.IsEnabled = true;
        }

        private void OnClickOkMove(object sender, EventArgs e)
        {
            App.Self.ToPageTop(this, new MovingPage());
        }

        private async void OnClickCancel(object sender, EventArgs e)
        {
            if (await PopupControl.OkCancelAlert("アプリ終了", "アプリを終了しますか？", "OK", "キャンセル"))
            {
                DependencyService.Get<IAssemblyInfo>().Quit();
            }
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result != WebNavigationResult.Success)
            {
                mButtonOk.IsEnabled = false;
                mButtonCancel.IsEnabled = false;

                await PopupControl.WarningAlert("ネットワークエラー", "ネットワークエラーが発生しました。ネットワーク環境をご確認の上、アプリを再起動してください。");

                // The check layout's visibility, set from isCheck, decides quit versus home.
                if (mLayoutCheck.IsVisible)
                {
                    DependencyService.Get<IAssemblyInfo>().Quit();
                }
                else
                {
                    await App.Self.CurrentMainPage.NavigateToHome();
                }
            }
            else
            {
                // Cancel is never re-enabled here; only OK reacts to a successful load.
                mButtonOk.IsEnabled = true;
            } 
        }
    }
}
