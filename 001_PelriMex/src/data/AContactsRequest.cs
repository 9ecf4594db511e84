namespace PelriMex.data
{
    /// <summary>
	/// お知らせ一覧リクエスト
	/// 
	/// [POST] /contacts
	/// </summary>
    public class AContactsRequest : ARequest
    {
    }
}
