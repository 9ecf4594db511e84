using PelriMex.util;

namespace PelriMex.data
{
	public class MetaMovieData : NotifyData
	{
		public bool is_streaming { get; set; }
		public bool is_download { get; set; }
		public bool is_vr { get; set; }
		public string jasrac { get; set; }
		public string media_banner1 { get; set; }
		public string link1 { get; set; }
		public string media_banner2 { get; set; }
		public string link2 { get; set; }
		public string media_banner3 { get; set; }
		public string link3 { get; set; }
		public string media_free { get; set; }
		public string media_copyright_image { get; set; }
		public string copyright { get; set; }

		/// <summary>
		/// Banners use false. thumbnail_free and thumbnail_copyright below use true, which differs
		/// from MetaImageData.
		/// </summary>
		public string thumbnail_banner1
		{
			get
			{
				return AUtil.UriCombine(media_banner1, false);
			}
		}

		public string thumbnail_banner2
		{
			get
			{
				return AUtil.UriCombine(media_banner2, false);
			}
		}

		public string thumbnail_banner3
		{
			get
			{
				return AUtil.UriCombine(media_banner3, false);
			}
		}

		public string thumbnail_free
		{
			get
			{
				return AUtil.UriCombine(media_free, true);
			}
		}

		public string thumbnail_copyright
		{
			get
			{
				return AUtil.UriCombine(media_copyright_image, true);
			}
		}
	}
}
