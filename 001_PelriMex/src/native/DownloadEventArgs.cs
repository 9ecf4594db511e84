/*
 * Event data for a finished download: whether the file was saved, and where it was saved.
 */
using System;

namespace PelriMex.native
{
    /// <summary>
    /// ダウンロード完了通知イベント
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
		/// ファイル保存済みフラグ
		/// </summary>
        public bool FileSaved;

        /// <summary>
		/// ダウンロードコンテンツのデータ保存先のパス
		/// </summary>
        public string FilePath = "";

        /// <summary>
        /// Both arguments are optional. A plain new DownloadEventArgs() leaves FileSaved false and
        /// sets FilePath to null, which replaces the "" initializer.
        /// </summary>
        public DownloadEventArgs(bool fileSaved = false,string filePath = null)
        {
            FileSaved = fileSaved;
            FilePath = filePath;
        }
    }
}
