/*
 * Notification item whose display colours follow its type and the theme the device requests, read
 * through Xamarin.Essentials AppInfo.
 */
using Xamarin.Essentials;

namespace PelriMex.data
{
	public class NotificationData : NotifyData
	{
		/// <summary>
		/// 通知タイプ
		/// </summary>
		protected string mType = "";
		public string type
		{
			get
			{
				return mType;
			}
			set
			{
				if (value != mType)
				{
					mType = value;
					// Both colour properties are raised with type, although only TitleColor
					// depends on it.
					OnPropertyChanged("type");
					OnPropertyChanged("TitleColor");
					OnPropertyChanged("BodyColor");
				}
			}
		}

		/// <summary>
		/// 本文
		/// </summary>
		public string message { get; set; }

		/// <summary>
		/// 送信日時
		/// </summary>
		public string send_at { get; set; }

		/// <summary>
		/// 作成日
		/// </summary>
		public string created_at { get; set; }

		public System.Drawing.Color TitleColor
		{
			get
			{
				// A CAUTION type is red in any theme; otherwise the title follows the same theme
				// rule as the body.
				if (type == "CAUTION")
				{
					return System.Drawing.Color.Red;
				}
				else if (AppInfo.RequestedTheme != AppTheme.Dark)
				{
					return System.Drawing.Color.Black;
				}
				return System.Drawing.Color.White;
			}
		}

		public System.Drawing.Color BodyColor
		{
			get
			{
				// Any theme other than Dark, including an unspecified one, gives black; nothing
				// raises a change when the theme switches.
				if (AppInfo.RequestedTheme != AppTheme.Dark)
				{
					return System.Drawing.Color.Black;
				}
				return System.Drawing.Color.White;
			}
		}
	}
}
