using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;

using PelriMex.native;
using PelriMex.util;
using PelriMex.data;

namespace PelriMex.page
{
	/*
	 * 追加機能
	 * 1) コピーライトを表示する :コピーライトを自動的に表示する
	 */
	public class AContentPage : ContentPage
	{
		// 1) コピーライトを表示する
		public static readonly BindableProperty IsCopyrightProperty = BindableProperty.Create(
			"IsCopyright",
			typeof(bool),
			typeof(AContentPage),
			true,
			defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// Read only in OnApplyTemplate, so changing it after the template is applied does not
		/// change the label.
		/// </summary>
		public bool IsCopyright
		{
			get { return (bool)GetValue(IsCopyrightProperty); }
			set { SetValue(IsCopyrightProperty, value); }
		}

		protected Thickness mSafeAreaInsets;

		// 追加の ToolbarItems 参照用
		protected ToolbarItem mOffline;

		public AContentPage()
		{
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// 1) コピーライトを表示する
			var copyright = GetTemplateChild("mLabelCopyright") as Label;
			if (copyright != null)
			{
				copyright.IsVisible = this.IsCopyright;
			}
		}

		private async void OnClickedOffline(object sender, EventArgs e)
		{
			string ok = "OK";
			string ng = "キャンセル";
			string title = "オフライン";
			string message = "オフライン動作しています。再認証しますか？";
			// Cancelling leaves the page offline and the button in place.
			if (!await PopupControl.OkCancelAlert(title, message, ok, ng))
			{
				return;
			}

			string uuid = AEnv.Self.getString("env_key_uuid","");
			AAuthResponse response = await AApi.Self.Auth(uuid, 0);
			// When the status is "OK" but is_moving is nonzero, nothing happens and the button
			// stays; only other statuses show the failure toast.
			if (response.status == "OK")
			{
				// 移動中の場合は動かない
				if (response.data.is_moving == 0)
				{
					// 成功したのでユーザーUUIDを更新する
					App.Self.SetUserUuid(response.data);
					AUtil.Toast("再認証に成功しました。");
					// Offlineボタンを除去する
					this.ToolbarItems.Remove(mOffline);
					// Clearing the field lets OnAppearing add a new button later if
					// App.Self.IsOffline is still true.
					mOffline = null;
				}
			}
			else
			{
				// 失敗
				AUtil.Toast("再認証に失敗しました。" + response.message);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The null check on mOffline stops repeated appearances from adding duplicate buttons.
			if (App.Self.IsOffline && this.ToolbarItems!= null && mOffline == null)
			{
				var MaterialFontFamily = (string)(OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["MaterialFontFamily"];
				mOffline = new ToolbarItem();	// ツールバー
				mOffline.IconImageSource = new FontImageSource() { FontFamily = MaterialFontFamily, Glyph = "\uDB80\uDD5B" };
				mOffline.Clicked += OnClickedOffline;
				this.ToolbarItems.Add(mOffline);
			}
			else if (!App.Self.IsOffline && mOffline != null)
			{
				this.ToolbarItems.Remove(mOffline);
				mOffline = null;
			}

			// iOS用のSafeAreaを更新する
			var insets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
			Xamarin.Forms.Application.Current.Resources["SafeAreaInsets"] = insets;
			// Left, right and bottom are kept and the top is zeroed, so insets (0,44,0,34) become
			// (0,0,0,34).
			Xamarin.Forms.Application.Current.Resources["BottomSafeAreaInsets"] = new Thickness( insets.Left, 0, insets.Right, insets.Bottom);

			var full = DependencyService.Get<IFullscreen>();
			full.Portrait();
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Repeats the resource update so the shared insets follow changes made while the page
			// is already shown.
			if (propertyName == "SafeAreaInsets")
			{
				// 上位にあるページのプロパティを常に更新する
				var insets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
				Xamarin.Forms.Application.Current.Resources["SafeAreaInsets"] = insets;
				Xamarin.Forms.Application.Current.Resources["BottomSafeAreaInsets"] = new Thickness(insets.Left, 0, insets.Right, insets.Bottom);
			}
		}

		/*
		 * Androidのバックボタンを横取りしてアプリ側で戻る処理をする
		 */
		protected override bool OnBackButtonPressed()
		{
			// Navigation is posted to the main thread, and returning true stops the platform's
			// default back action.
			Device.BeginInvokeOnMainThread(() => {
				App.Self.BackPage();
	        });
			// 終了しない
			return true;
		}
	}
}
