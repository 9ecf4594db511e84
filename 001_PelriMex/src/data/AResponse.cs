/*
 * Base of the API response types: a status string plus a message. The derived types add their own
 * data on top.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using PelriMex.util;

namespace PelriMex.data
{
    /// <summary>
	/// APIレスポンスベースクラス
	/// </summary>
    public class AResponse : NotifyData
    {
        /// <summary>
        /// These are named values for status. The status property itself is a free string, so it
        /// can also hold values outside these three.
        /// </summary>
        public const string STATUS_OK = "OK"; 
        public const string STATUS_ERROR = "ERROR";
        public const string STATUS_WARNING = "WARNING";

        /// <summary>
		/// ステータス
		/// </summary>
        public string status { get; set; } 

        /// <summary>
		/// メッセージ
		/// </summary>
        public string message { get; set; }
    }
}
