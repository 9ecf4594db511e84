namespace PelriMex.data
{
    /// <summary>
	/// お問い合わせ通知レスポンス
	/// 
	/// [POST] /contact
	/// </summary>
    public class AContactResponse : AResponse
    {
    }
}
