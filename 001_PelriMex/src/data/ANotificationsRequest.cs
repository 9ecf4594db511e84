namespace PelriMex.data
{
    /// <summary>
	/// お知らせ一覧リクエスト
	/// 
	/// [POST] /notifications
	/// </summary>
    public class ANotificationsRequest : ARequest
    {
    }
}
