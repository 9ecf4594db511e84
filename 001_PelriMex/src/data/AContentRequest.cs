namespace PelriMex.data
{
    /// <summary>
	/// コンテンツ情報詳細リクエスト
	/// 
	/// [POST] /content
	/// </summary>
    public class AContentRequest : ARequest
    {
        /// <summary>
        /// コンテンツ UUID
        /// </summary>
        public string content_uuid { get; set; }
    }
}
