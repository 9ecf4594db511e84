namespace PelriMex.data
{
	/// <summary>
	/// Package unlocked by the scanned code.
	/// </summary>
	public class AQrcodeResponse : AResponse
	{
		/// <summary>
		/// パッケージ情報
		/// </summary>
		public PackageData data { get; set; }
	}
}
