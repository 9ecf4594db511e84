namespace PelriMex.data
{
    /// <summary>
	/// FCMトークン変更リクエスト
	/// 
	/// [POST] /fcm_token
	/// </summary>
    public class AFcmTokenRequest : ARequest
    {
        /// <summary>
		/// FCMトークン
		/// </summary>
        public string fcm_token { get; set; }
    }
}
