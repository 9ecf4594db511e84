namespace PelriMex.data
{
    /// <summary>
	/// お問い合わせ通知
	/// 
	/// [POST] /contact
	/// </summary>
    public class AContactRequest : ARequest
    {
        /// <summary>
		/// OS名
		/// </summary>
        public string os { get; set; }
        /// <summary>
		/// アプリバージョン
		/// </summary>
        public string app_version { get; set; }
        /// <summary>
		/// 種別
		/// </summary>
        public string type { get; set; }
        /// <summary>
		/// タイトル
		/// </summary>
        public string title { get; set; }
        /// <summary>
		/// メッセージ
		/// </summary>
        public string message { get; set; }

        /// <summary>
		/// お知らせID
		/// </summary>
        public ulong? contact_id { get; set; }
    }
}
