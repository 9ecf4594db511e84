using PelriMex.util;

namespace PelriMex.data
{
	public class MetaImageData : NotifyData
	{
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
		/// Recomputed on each read; setting media_banner1 raises no change for this property.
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
				return AUtil.UriCombine(media_free, false);
			}
		}

		public string thumbnail_copyright
		{
			get
			{
				return AUtil.UriCombine(media_copyright_image, false);
			}
		}
	}
}
