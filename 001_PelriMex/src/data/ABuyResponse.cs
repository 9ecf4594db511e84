namespace PelriMex.data
{
    /// <summary>
	/// コンテンツ購入 API レスポンス
	/// 
	/// [POST] /buy
	/// </summary>
    public class ABuyResponse : AResponse
    {
    }
}
