namespace PelriMex.native
{
	/// <summary>
	/// フルスクリーン操作
	/// </summary>
	public interface IFullscreen
	{
		/// <summary>
		/// ジェスチャー領域確保
		/// </summary>
		void SetDecorFitsSystemWindows(bool fitsSystemWindows);

		/// <summary>
		/// フルスクリーン
		/// </summary>
		void Fullscreen(bool isFullscreen);

		/// <summary>
		/// 横向き
		/// </summary>
		void Landscape();

		/// <summary>
		/// 縦向き
		/// </summary>
		void Portrait();
	}
}
