namespace PelriMex.data
{
    /// <summary>
	/// FCMトークン変更リクエストレスポンス
	/// 
	/// [POST] /fcm_token
	/// </summary>
    public class AFcmTokenResponse : AResponse
    {
    }
}
