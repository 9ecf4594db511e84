/*
 * Carries the contacts list from the contacts call and stores it locally. Save and Load both pass
 * the fixed name contacts.xml to AUtil, so Load reads back under the same name that Save wrote.
 */
using System.Collections.ObjectModel;

using PelriMex.util;

namespace PelriMex.data
{
    /// <summary>
	/// お知らせ一覧レスポンス
	/// 
	/// [POST] /contacts
	/// </summary>
    public class AContactsResponse : AResponse
    {
        public class Data
        {
            public ObservableCollection<ContactData> contacts { get; set; }
        }

        /// <summary>
		/// お知らせ
		/// </summary>
        public Data data { get; set; }

        public void Save()
        {
            AUtil.WriteXml("contacts.xml",this);
        }

        public static AContactsResponse Load()
        {
            return AUtil.LoadXml<AContactsResponse>("contacts.xml");
        }
    }
}
