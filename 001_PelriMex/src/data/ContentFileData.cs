using System;

namespace PelriMex.data
{
	public class ContentFileData : NotifyData
	{
		/// <summary>
		/// UUID
		/// </summary>
		public string uuid { get; set; }

		/// <summary>
		/// ファイルサイズ
		/// </summary>
		public UInt64 size { get; set; }

		/// <summary>
		/// 拡張子
		/// </summary>
		public string extension { get; set; }
	}
}
