namespace PelriMex.data
{
    /// <summary>
	/// コンテンツメタ情報リクエスト
	/// 
	/// [POST] /content_meta
	/// </summary>
    public class AContentMetaRequest : ARequest
    {
        /// <summary>
		/// コンテンツUUID
		/// </summary>
        public string content_uuid { get; set; }
    }
}
