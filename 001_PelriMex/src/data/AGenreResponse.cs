using System.Collections.ObjectModel;

namespace PelriMex.data
{
    /// <summary>
	/// ジャンルレスポンス
	/// 
	/// [POST] /genres
	/// </summary>
    public class AGenreResponse : AResponse
    {
        /// <summary>
		/// ジャンルデータ
		/// </summary>
        public ObservableCollection<GenreData> data { get; set; }
    }
}
