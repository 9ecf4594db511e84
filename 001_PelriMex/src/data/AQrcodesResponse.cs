/*
 * Holds a list of QR entries, each pairing a QrcodeData with its own created_at string, and saves
 * or loads the whole response as qrcodes.xml through AUtil's XML helpers.
 */
using System.Collections.ObjectModel;
using PelriMex.util;

namespace PelriMex.data
{
	public class AQrcodesResponse : AResponse
	{
		public class PlayerQrcode
		{
			/// <summary>
			/// QRコード情報
			/// </summary>
			public QrcodeData qrcode { get; set; }

			/// <summary>
			/// 読み込み日
			/// </summary>
			public string created_at { get; set; }
		}

		public class Data
		{
			public ObservableCollection<PlayerQrcode> playerQrcodes { get; set; }
		}

		public Data data { get; set; }

		public void Save()
		{
			AUtil.WriteXml<AQrcodesResponse>("qrcodes.xml", this);
		}

		public static AQrcodesResponse Load()
		{
			return AUtil.LoadXml<AQrcodesResponse>("qrcodes.xml");
		}
	}
}
