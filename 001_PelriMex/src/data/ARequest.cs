namespace PelriMex.data
{
    /// <summary>
	/// APIリクエストベースクラス
	/// </summary>
    public class ARequest : NotifyData
    {
        /// <summary>
        /// 端末UUID
        /// </summary>
        public string device_uuid { get; set; }

        /// <summary>
        /// ユーザーUUID
        /// </summary>
        public string user_uuid { get; set; }
    }
}
