/*
 * Holds a packages-and-tags response and saves or loads the whole object as packages.xml through
 * AUtil's XML helpers.
 */
using System.Collections.ObjectModel;
using PelriMex.util;

namespace PelriMex.data
{
	public class APackagesResponse : AResponse
	{
		public Data data { get; set; }

		public class Data
		{
			public ObservableCollection<PackageData> packages { get; set; }
			public ObservableCollection<TagData> tags { get; set; }
		}

		public void Save()
		{
			AUtil.WriteXml<APackagesResponse>("packages.xml", this);
		}

		public static APackagesResponse Load()
		{
			return AUtil.LoadXml<APackagesResponse>("packages.xml");
		}
	}
}
