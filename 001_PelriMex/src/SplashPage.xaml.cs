/*
 * Runs the startup decision once the splash first appears. It fetches the terms URL and falls back
 * to the stored URL if that fails. A missing device UUID opens registration terms. Unaccepted
 * terms show an alert and then the update screen. Otherwise authentication runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.util;
using PelriMex.data;
using PelriMex.page;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Contracts;

namespace PelriMex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SplashPage : AContentPage
	{
		/// <summary>
		/// Stops the API call and routing from running again when this page reappears.
		/// </summary>
		protected bool mIsFirst = true;

		public SplashPage ()
		{
			InitializeComponent ();
			mLabelVersion.Text = AUtil.GetAppVersion();
		}

		/** 表示時 */
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			if (mIsFirst)
			{
				mIsFirst = false;
				//利用規約URL取得
				var res = await AApi.Self.Terms();
				//APIが正常なら...
				if (res.status == "OK")
				{
					App.Self.TermsUrl = res.data.url;
					//記録しておく
					AEnv.Self.setString("env_terms", App.Self.TermsUrl);
				} else {
					//取得失敗時は記録済みの利用規約URLを使用
					AEnv.Self.setBoolean("terms-dmv.html", true);
					// Uses the last saved URL, or the default when none was saved; the line above
					// marks that default as accepted.
					App.Self.TermsUrl = AEnv.Self.getString("env_terms", "terms-dmv.html");
				}
				// UUIDが登録されていなければ
				if (AEnv.Self.getString("env_key_uuid", "").Length == 0)
				{
                    ALog.Info("デバイスUUIDが見つからないため新規登録開始");
					//規約画面を表示
					App.Self.ToPageTop(this, new TermsPage(true));
					
				} else
				{
					//現在の利用規約に同意していない場合
					if (!AEnv.Self.getBoolean(App.Self.TermsUrl, false))
					{
						await PopupControl.InfoAlert("利用規約", "利用規約が更新されました。利用規約の確認をお願いいたします。");
						//更新通知通受け入れ画面
						App.Self.ToPageTop(this, new TermsPage(true) {
							IsRegister = false
						});
					} else
					{
						//認証へ
						await App.Self.Auth(this, false);
					}
				}
			}
		}

		/** 非表示時 */
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
