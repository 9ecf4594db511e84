/*
 * Carries the notification list from the notifications call and stores it locally under the fixed
 * name notifications.xml. Save and Load share that name, so Load reads back under the name Save
 * wrote.
 */
using System.Collections.ObjectModel;

using PelriMex.util;

namespace PelriMex.data
{
    /// <summary>
	/// お知らせ一覧レスポンス
	/// 
	/// [POST] /notifications
	/// </summary>
    public class ANotificationsResponse : AResponse
    {
        public class Data
        {
            /// <summary>
			/// お知らせ
			/// </summary>
            public ObservableCollection<NotificationData> notifications { get; set; }
        }

        /// <summary>
		/// お知らせ
		/// </summary>
        public Data data { get; set; }

        public void Save()
        {
            AUtil.WriteXml("notifications.xml",this);
        }

        /// <summary>
        /// This is static, so the stored list can be read without first having a response object.
        /// </summary>
        public static ANotificationsResponse Load()
        {
            return AUtil.LoadXml<ANotificationsResponse>("notifications.xml");
        }
    }
}
