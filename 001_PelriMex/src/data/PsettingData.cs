/*
 * Player settings with two notification flags, both on by default, and a nickname. The flag
 * setters always raise a change, while nickname raises one only when the value differs.
 */
namespace PelriMex.data
{
	public class PsettingData : NotifyData
	{
		// protected
		protected bool mIsNotifyContent = true;
		protected bool mIsNotifyAlert = true;
		protected string mNickname;

		public bool is_notify_content
		{
			get
			{
				return mIsNotifyContent;
			}
			set
			{
				mIsNotifyContent = value;
				OnPropertyChanged("is_notify_content");
			}
		}

		public bool is_notify_alert
		{
			get
			{
				return mIsNotifyAlert;
			}
			set
			{
				mIsNotifyAlert = value;
				OnPropertyChanged("is_notify_alert");
			}
		}

		public string nickname
		{
			get
			{
				return mNickname;
			}
			set
			{
				if (mNickname != value)
				{
					mNickname = value;
					OnPropertyChanged("nickname");
				}
			}
		}
	}
}
