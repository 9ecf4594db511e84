/*
 * Response carrying a collection of packages, an integer total and a collection of tags.
 */
using System.Collections.ObjectModel;

namespace PelriMex.data
{
	public class ASalesResponse : AResponse
	{
		public class Data
		{
			public ObservableCollection<PackageData> packages { get; set; }
			public int total { get; set; }
			public ObservableCollection<TagData> tags { get; set; }
		}

		public Data data { get; set; }
	}
}
