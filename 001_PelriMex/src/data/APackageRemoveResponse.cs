using System.Collections.ObjectModel;

namespace PelriMex.data
{
    /// <summary>
	/// パッケージ未保持通知レスポンス
	/// 
	/// [POST] /package_remove
	/// </summary>
    public class APackageRemoveResponse : AResponse
    {
        /// <summary>
        /// The package list is nested under data, so both data and packages need checking before
        /// reading the list.
        /// </summary>
        public class Data
        {
            /// <summary>
			/// パッケージデータ
			/// </summary>
            public ObservableCollection<PackageData> packages { get; set; }
        }
        /// <summary>
		/// パッケージデータ
		/// </summary>
        public Data data { get; set; }
    }
}
