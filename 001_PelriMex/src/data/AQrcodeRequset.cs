/*
 * Request carrying a single QR code string.
 */
using PelriMex.util;

namespace PelriMex.data
{
	public class AQrcodeRequset : ARequest
	{
		/// <summary>
		/// QRコード情報
		/// </summary>
		public string qrcode { get; set; }
	}
}
