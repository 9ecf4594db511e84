namespace PelriMex.data
{
	public class QrcodeData
	{
		/// <summary>
		/// 読み込み日
		/// </summary>
		public string created_at { get; set; }

		/// <summary>
		/// パッケージ情報
		/// </summary>
		public PackageData package { get; set; }
	}
}
