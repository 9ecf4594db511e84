using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelriMex.data
{
    /// <summary>
	/// API認証レスポンス
	/// </summary>
    public class AAuthResponse : AResponse
    {
        /// <summary>
		/// ユーザー固有情報
		/// </summary>
        public UserData data { get; set; }
    }
}
