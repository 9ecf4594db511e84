/*
 * Shows and edits the player's settings on a deep copy of the user data's psetting, so edits stay
 * off the stored data until saved. OnAppearing binds that copy, leaves the page with a warning
 * when there is no user data, and flags device notifications that are off. Saving sends the copy
 * to the server and, on "OK", stores the returned data.
 */
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using PelriMex.data;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : AContentPage
	{
		protected PsettingData psetting { get { return BindingContext as PsettingData; } }

		public SettingsPage()
		{
			InitializeComponent();
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// ユーザーデータがなければ復旧できないので先に遷移
			if (App.Self.UserData != null)
			{
				if (BindingContext == null)
				{
					// Filled only while unbound, so coming back from the nickname modal keeps
					// unsaved edits.
					BindingContext = AUtil.DeepCopy<PsettingData>(App.Self.UserData.psetting);
				}
				// The warning row is added once, however often the page reappears.
				if((await DependencyService.Get<IAssemblyInfo>().GetNotificationSetting()) == false && !mTableNotification.OfType<TextCell>().Any())
				{
					mTableNotification.Add(new TextCell { Text = "⚠️端末の通知設定がOFFになっています。", TextColor = Color.Red });
				}
			}
			else
			{
				await PopupControl.WarningAlert("オフライン", "オフラインのため設定を確認、変更することはできません。");
				App.Self.BackPage();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		async public void OnClickSave(object sender, EventArgs e)
		{
			var ret = await AApi.Self.PlayerSetting(this.BindingContext as PsettingData);
			if (ret.status == "OK")
			{
				App.Self.UserData.psetting = ret.data;

				// A fresh copy again keeps later edits off the stored settings until the next
				// save.
				BindingContext = AUtil.DeepCopy<PsettingData>(App.Self.UserData.psetting);
				await PopupControl.InfoAlert("設定保存", "設定を保存しました。");
			}
			else
			{
				await PopupControl.WarningAlert("設定保存エラー", "ネットワークエラーが発生しました。" + ret.message);
			}
		}

		async void OnTappedNickname(object sender, EventArgs e)
		{
			NicknamePage nicknamePage = new NicknamePage { Nickname = psetting.nickname, IsFirst = false };
			nicknamePage.Disappearing += (s2, e2) =>
			{
				// Runs whenever the modal closes; the nickname reaches the server only through
				// OnClickSave.
				psetting.nickname = nicknamePage.Nickname;
			};
			await App.Self.CurrentMainPage.Navigation.PushModalAsync(nicknamePage);
		}

	}
}
