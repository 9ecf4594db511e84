/*
 * Fills the About table with the app version, OS name and version, and the current user UUID. The
 * host cell shows the configured base URL, except for one host where the cell and its whole
 * section are removed.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using PelriMex.util;

namespace PelriMex.page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : AContentPage
	{
		public AboutPage()
		{
			InitializeComponent();

			mTextCellVersion.Detail = AUtil.GetAppVersion();
			mTextCellOs.Detail = DeviceInfo.Platform.ToString();
			mTextCellOsVersion.Detail = DeviceInfo.VersionString;
			mTextCellUserUuid.Detail = App.Self.UserUuid;
			var host = AEnv.Self.getString("env_key_base_url","");

			// 開発ホストはここまで表示する、商用持ちは非表示
			if (host=="https://app.service.example/")
			{
				mSectionElse.Remove(mTextCellHost);
				mTableView.Root.Remove(mSectionElse);
			}
			else
			{
				mTextCellHost.Detail = host;
			}
		}
	}
}
