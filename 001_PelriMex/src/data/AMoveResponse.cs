namespace PelriMex.data
{
    /// <summary>
	/// 端末引越しレスポンス
	/// 
	/// [POST] /move
	/// </summary>
    public class AMoveResponse : AResponse
    {
        /// <summary>
        /// The moving code arrives nested under data, so data can be null when the response carries
        /// no payload.
        /// </summary>
        public class Data
        {
            /// <summary>
			/// 引越しコード
			/// </summary>
            public string moving_code { get; set; }
        }

        /// <summary>
		/// データ
		/// </summary>
        public Data data { get; set; }
    }
}
