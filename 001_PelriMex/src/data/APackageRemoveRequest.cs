using System.Collections.ObjectModel;

namespace PelriMex.data
{
    /// <summary>
	/// パッケージ未保持通知リクエスト
	/// 
	/// [POST] /package_remove
	/// </summary>
    public class APackageRemoveRequest : ARequest
    {
        /// <summary>
		/// パッケージUUID一覧
		/// </summary>
        public ObservableCollection<string> uuids { get; set; }
    }
}
