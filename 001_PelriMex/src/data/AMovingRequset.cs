namespace PelriMex.data
{
    /// <summary>
	/// 端末引越しリクエスト
	/// 
	/// [POST] /moving
	/// </summary>
    public class AMovingRequset : ARequest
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
		/// 引越しコード
		/// </summary>
        public string moving_code { get; set; }
    }
}
