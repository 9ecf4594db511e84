namespace PelriMex.data
{
    /// <summary>
	/// コンテンツ購入リクエスト
	/// 
	/// [POST] /buy
	/// </summary>
    public class ABuyRequest : ARequest
    {
        /// <summary>
        /// パッケージUUID
        /// </summary>
        public string package_uuid { get; set; }
    }
}
