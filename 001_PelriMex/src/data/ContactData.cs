using System;

namespace PelriMex.data
{
	public class ContactData : NotifyData
	{
		/// <summary>
		/// ID
		/// </summary>
		public UInt64 id { get; set; }

		/// <summary>
		/// ユーザUUID
		/// </summary>
		public string device_uuid { get; set; }

		public string type { get; set; }

		/// <summary>
		/// タイトル
		/// </summary>
		public string title { get; set; }

		public string message { get; set; }

		/// <summary>
		/// 作成日
		/// </summary>
		public string created_at { get; set; }

		public bool is_reply { get; set; }

		public bool is_read { get; set; }

		/// <summary>
		/// True only when device_uuid is null. That is taken here to mean the message came from the
		/// other side rather than this device.
		/// </summary>
		public bool IsVisibleReply
		{
			get
			{
				return (device_uuid == null);
			}
		}
	}
}
