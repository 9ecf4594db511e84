namespace PelriMex.data
{
    /// <summary>
	/// コンテンツファイルダウンロードリクエスト
	/// 
	/// [POST] /content_file
	/// </summary>
    public class AContentFileRequest : ARequest
    {
        /// <summary>
		/// コンテンツファイルUUID
		/// </summary>
        public string content_file_uuid { get; set; }
    }
}
