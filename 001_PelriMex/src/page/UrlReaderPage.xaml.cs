/*
 * Page where the user types a URL and registers it. The OK handler checks the text and converts it
 * with ParseQrcode. It then passes the result to sendQrcode, and on success clears the entry, sets
 * App.Self.IsReload and navigates home. sendQrcode calls AApi.Self.Register, gives sound and
 * vibration feedback and shows an alert for the outcome. The OK button stays disabled until the
 * handler ends, and any exception along the way ends in a generic warning alert.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class UrlReaderPage : AContentPage
	{
		public UrlReaderPage()
		{
			InitializeComponent();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        //tolを加工する 
        //正常な場合 toluifile + Url
        //不正な場合 null
        public static string ParseQrcode(string url)
        {
            // The Uri constructor throws for text that is not an absolute URI; OnClickOk catches
            // that and shows its generic error alert.
            Uri uri = new Uri(url);
            if (uri.Scheme == "valdevel" || uri.Scheme == "dmv")//tolファイルのパスは正しい(アプリ間で受け渡された場合)
            {
                return url;
            }
            //文字列を加工
            string[] paths = uri.LocalPath.Split('/');
            if (paths.Length >= 2)
            {
                return "tol://" + paths[paths.Length - 2] + "/" + paths[paths.Length - 1];
            }

            // Reached only when LocalPath contains no '/', since a leading slash alone already
            // yields two elements.
            return null;
        }
       
        async void OnClickOk( object sender, EventArgs e )
        {
            //ボタンを非活性にしてクリック出来なくする
            var btn = sender as Button;
            btn.IsEnabled = false;
            try
            {
                if( string.IsNullOrEmpty( mEntryUrl.Text ) )
                {
                    await PopupControl.WarningAlert( "URL読込", "URLが入力されていません。入力してください。" );
                    return;
                }

				string qrcode = ParseQrcode( mEntryUrl.Text );
                if (qrcode == null)
                {
                    await PopupControl.WarningAlert("URL読込", "不明なURLを読み込みました。再度お試しください。");
                    return;//念のためボタンを活性化してreturnする
                }

                // Clears the entry and returns home only when registration reported OK; on failure
                // the text stays for another try.
                if ( await sendQrcode( qrcode ) == true )
				{
                    //テキストボックスを空にする
                    mEntryUrl.Text = "";

                    //modal画面から戻る
                    App.Self.IsReload = true;
                    await App.Self.CurrentMainPage.NavigateToHome();
				}
            }
            catch (Exception)
            {
                await PopupControl.WarningAlert("URL読込", "不明なエラーが発生しました。URLをご確認の上、再度お試しください。");
            }
            finally
            {
                //ボタンを活性化する
                btn.IsEnabled = true;
            }
        }

        protected async Task<bool> sendQrcode( string qrcode )
        {
            var task = new TaskCompletionSource<bool>();
            PelriMex.data.AQrcodeResponse res = await AApi.Self.Register( qrcode );

            if( res.status == "OK" )
            {
                //バイブと音を鳴らす
                DependencyService.Get<IAudio>().Play("readQR.mp3");
                Vibration.Vibrate(200);
                // Two 200 ms vibrations separated by a 300 ms wait give a double buzz.
                await Task.Delay(300);
                Vibration.Vibrate(200);

                // A disabled package is still registered, so this path also returns true and leads
                // to home navigation.
                if ( res.data.is_enabled == false )
                {
                    await PopupControl.WarningAlert( "URL読込", "URLは登録しましたが、パッケージが無効な状態のためホーム画面に当パッケージは表示されません。有効化までしばらくお待ちください。\n" + res.message );
                }
                else
                {
                    await PopupControl.InfoAlert( "URL読込", "URL読込に成功しました。\n" + res.message );
                }
                task.SetResult( true );
            }
            else
            {
                await PopupControl.ErrorAlert( "URL読込", "URL読込に失敗しました。\n" + res.message );
                task.SetResult( false );
            }
            return await task.Task;
        }

        protected async void OnClickCancel(object sender, System.EventArgs e)
        {
            // Leaves without setting IsReload, unlike a successful OK.
            await App.Self.CurrentMainPage.NavigateToHome();
        }
    }
}
