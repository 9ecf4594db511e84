/*
 * Runs a QR code scanner page that turns a scanned code into a registration request. The scanner
 * runs only while the page is visible. Each scan result passes through OnScanResult to
 * ValidateCodeCommand, whose CanExecute reads canScan. ValidateCode clears that flag, normalises
 * the text with ParseQrcode and registers it through sendQrcode. On success it navigates home, and
 * the flag is set again in every case.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.util;
using PelriMex.data;
using PelriMex.native;
using ZXing;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrcodeReaderPage : AContentPage
    {
        public ICommand ValidateCodeCommand { get; private set; }
        /// <summary>
        /// Gate for the command: false while one scan is being handled, so repeated results from
        /// the live scanner are dropped.
        /// </summary>
        private bool canScan = true;

        public QrcodeReaderPage()
        {
            InitializeComponent();

            // The CanExecute lambda reads canScan on every check; CanScan raises ChangeCanExecute
            // after each change.
            ValidateCodeCommand = new Command<Result>(ValidateCode, r => canScan);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            mScannerView.IsScanning = true;
            mScannerView.IsAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            mScannerView.IsScanning = false;

            base.OnDisappearing();
        }

        public static string ParseQrcode(string url)
        {
            Uri uri = new Uri(url);
            if (uri.Scheme == "valdevel" || uri.Scheme == "dmv")
            {
                return url;
            }
            var parse = uri.LocalPath.Split('/');
            if (parse.Length >= 2)
            {
                return "tol://" + parse[parse.Length-2] + "/" + parse[parse.Length-1];
            }
            return null;
        }

        private void ValidateCode(Result result)
        {
            // Cleared before the async work starts; the finally block restores it on every path,
            // including the early return and exceptions.
            CanScan(false);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    string qrUrl = ParseQrcode(result.Text);
                    if (qrUrl == null)
                    {
                        await PopupControl.WarningAlert("QR読込", "不明なURLを読み込みました。再度お試しください。");
                        return;
                    }
                    if (await sendQrcode(qrUrl))
                    {
                        // IsReload is set before returning home.
                        App.Self.IsReload = true;
                        await App.Self.CurrentMainPage.NavigateToHome();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    CanScan(true);
                }
            });
        }

        private void CanScan(bool value)
        {
            canScan = value;
            ((Command)ValidateCodeCommand).ChangeCanExecute();
        }

        private void OnScanResult(Result result)
        {
            // Checking CanExecute first ignores results that arrive while a previous code is still
            // being processed.
            if (ValidateCodeCommand.CanExecute(result))
                ValidateCodeCommand.Execute(result);
        }

        protected async Task<bool> sendQrcode(string qrcode)
        {
            TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
            // Returns true only when the response status is "OK"; every other status shows an
            // error and returns false.
            AQrcodeResponse res = await AApi.Self.Register(qrcode);
            if (res.status == "OK")
            {
                DependencyService.Get<IAudio>().Play("readQR.mp3");
                // Two 200 ms vibrations separated by a 300 ms pause.
                Vibration.Vibrate(200);
                await Task.Delay(300);
                Vibration.Vibrate(200);

                // Registration succeeded, but the package stays hidden until it is enabled, so a
                // warning is shown.
                if (res.data.is_enabled == false)
                {
                    await PopupControl.WarningAlert("QRコード登録", "QRコードは登録しましたが、パッケージが無効な状態のためホーム画面に当パッケージは表示されません。有効化までしばらくお待ちください。\n"+res.message);
                }
                else
                {
                    await PopupControl.InfoAlert("登録成功", "登録に成功しました。\n"+res.message);
                }
                task.SetResult(true);
            }
            else
            {
                await PopupControl.ErrorAlert("QRコード登録", "QRコード登録に失敗しました。\n"+res.message);
                task.SetResult(false);
            }
            return await task.Task;
        }

        protected async void OnClickCancel(object sender, EventArgs e)
        {
            await App.Self.CurrentMainPage.NavigateToHome();
        }
    }

}
