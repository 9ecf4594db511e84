using System;
using PelriMex.data;

namespace PelriMex.native
{
	/// <summary>
	/// ダウンローダー
	/// </summary>
	public interface IDownloader
	{
		/// <summary>
		/// 権限確認
		/// </summary>
		void CheckPermission();

		/// <summary>
		/// ファイルダウンロード
		/// </summary>
		void DownloadFile(string url, string folder);

		/// <summary>
		/// ダウンロード
		/// </summary>
		event EventHandler<DownloadEventArgs> OnFileDownloaded;
	}
}
