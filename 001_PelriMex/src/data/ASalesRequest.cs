namespace PelriMex.data
{
	/// <summary>
	/// Shop search query. With the defaults, 10 items per page and page -1 are sent unless the
	/// caller sets them.
	/// </summary>
	public class ASalesRequest : ARequest
	{
		/// <summary>
		/// 1ページあたりの表示件数
		/// </summary>
		public int itemsPerPage { get; set; } = 10;

		/// <summary>
		/// ページ番号
		/// </summary>
		public int page { get; set; } = -1;

		/// <summary>
		/// タグ
		/// </summary>
		public string tag { get; set; }

		/// <summary>
		/// ソートする項目
		/// </summary>
		public string sortBy { get; set; }

		/// <summary>
		/// 降順
		/// </summary>
		public bool sortDesc { get; set; }

		/// <summary>
		/// 検索名前
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// ジャンル検索
		/// </summary>
		public string genre { get; set; }
	}
}
