namespace PelriMex.data
{
    /// <summary>
	/// API認証リクエスト
	/// </summary>
    public class AAuthRequset : ARequest
    {
        /// <summary>
		/// 新規登録フラグ
		/// </summary>
        public int is_register { get; set; }
        /// <summary>
		/// OS名
		/// </summary>
        public string os { get; set; }
        /// <summary>
		/// アプリバージョン
		/// </summary>
        public string app_version { get; set; }
        /// <summary>
		/// 端末個体識別スルーフラグ
		/// </summary>
        public bool? is_notify_device { get; set; }
    }
}
