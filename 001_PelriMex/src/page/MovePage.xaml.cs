/*
 * Runs the device-move registration screen. On appearing, offline users are sent back to the main
 * page; otherwise update draws one of two states based on App.Self.UserData.is_moving. Registering
 * calls AApi.Self.Move, saves the returned code locally and reloads the page. Cancelling calls
 * MoveCancel and clears the local state. The copy and end buttons copy the code or offer to quit
 * the app. Local user data changes only after the server answers with status "OK".
 */
using System;
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using PelriMex.data;
using PelriMex.util;

namespace PelriMex.page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MovePage : AContentPage
	{
		public MovePage()
		{
			InitializeComponent();
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (App.Self.IsOffline)//オフラインモードは対応しないことにした
            {
				await PopupControl.WarningAlert("オフライン", "オフラインモード中はお引越し登録することはできません。");
				// Returning here keeps update from running on a page that is being left.
				App.Self.ToMain(this);
				return;
			}
			update();
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
        #region 表示内容更新処理

        protected void update()
        {
			// Any nonzero is_moving counts as registered. The cancel and OK buttons are enabled
			// oppositely, so only the action that fits the current state is available.
			if(App.Self.UserData.is_moving != 0)
			{
				mLabelMessage.FormattedText = new FormattedString { Spans = {
					new Span() { Text = "お引越し登録中です。", FontAttributes = FontAttributes.Bold },
				}};
				mLabelMovingCode.Text = "お引越しコード："+App.Self.UserData.moving_code;
				mLabelInfo.FormattedText = new FormattedString { Spans = {
					new Span() { Text = "※お引越しが完了しましたら、アプリを終了してください。" },
					new Span() { Text = Environment.NewLine },
					new Span() { Text = "※お引越し解除ボタンを押すとお引越し登録を解除することができます。" },
				}};
				mButtonCancel.IsEnabled = true;
				mButtonOk.IsEnabled = false;

				mButtonCopy.IsVisible = true;
				mButtonEnd.IsVisible = true;

			}else{
				mLabelMessage.FormattedText = new FormattedString { Spans = {
					new Span() { Text = "お引越しボタンを押すと、お引越し登録を行うことができます。" },
					new Span() { Text = "お引越し登録後、お引越しコードが表示されますので、新しい端末でお引越しコードを入力しお引越しを完了させてください。" },
					new Span() { Text = Environment.NewLine },
					new Span() { Text = "誤ってお引越し登録した場合は、お引越し解除ボタンを押すとお引越し登録を解除することができます。" },

					new Span() { Text = Environment.NewLine + Environment.NewLine},
					new Span() { Text = "※お引越し登録中は本アプリが使用できなくなりますのでご注意ください。", TextColor = Color.Red, FontAttributes=FontAttributes.Bold },
					new Span() { Text = Environment.NewLine },
					new Span() { Text = "※お引越しコードの有効期限は２４時間です。", TextColor = Color.Red, FontAttributes=FontAttributes.Bold },
				}};
				mLabelMovingCode.Text = "";
				mLabelInfo.Text = "";
				mButtonCancel.IsEnabled = false;
				mButtonOk.IsEnabled = true;

                mButtonCopy.IsVisible = false;
                mButtonEnd.IsVisible = false;

            }

        }

        #endregion


        #region イベント処理

        private async void OnClickOk(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The tapped button stays disabled while the request is pending, so a second tap
            // cannot send another Move call.
            btn.IsEnabled = false;

			var a = await AApi.Self.Move();
			if(a.status == "OK")
            {
				App.Self.UserData.is_moving = 1;
				App.Self.UserData.moving_code = a.data.moving_code;
				// A new MovePage is placed on top, and its OnAppearing runs update with is_moving
				// set, which displays the code.
				App.Self.ToPageTop(this, new MovePage());
            }else
            {
				AUtil.Toast("お引越し登録に失敗しました。再度お試しください。"+a.message, false);
			}
            // Re-enabled in both the success and failure branches.
            btn.IsEnabled = true;
        }
        private async void OnClickCancel(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // This handler never re-enables the button directly. On failure, update resets the
            // enabled states from the unchanged is_moving.
            btn.IsEnabled = false;
            {
				var a = await AApi.Self.MoveCancel();
				if (a.status == "OK")
				{
					App.Self.UserData.is_moving = 0;
					App.Self.UserData.moving_code = "";
					App.Self.ToMain(this);

				}else 
				{
					AUtil.Toast("お引越しキャンセルに失敗しました。お引越しが完了した場合は、アプリを終了してください。" + Environment.NewLine+ "お引越しが完了していない場合はネットワーク状況をご確認ください。", false);
                    update();
                }

            }

        }

        private async void OnClickedCopy(object sender, EventArgs e)
        {
            // Copies the stored code unchanged. The button is visible only while is_moving is
            // nonzero.
            await Clipboard.SetTextAsync(App.Self.UserData.moving_code);
        }
        private void OnClickEnd(object sender, System.EventArgs e)
        {
            var btn = sender as Button;
            btn.IsEnabled = false;

            // After the dialog, update redraws the page and re-enables the button whenever Quit
            // returns or the user cancels.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await PopupControl.OkCancelAlert("アプリ終了", "アプリを終了しますか？", "OK", "キャンセル"))
                {
                    DependencyService.Get<PelriMex.native.IAssemblyInfo>().Quit();
                }
                update();
                btn.IsEnabled = true;

            });

        }

        #endregion

    }
}
