/*
 * Holds a list of products under data and saves or loads the whole response as products.xml
 * through AUtil's XML helpers.
 */
using System.Collections.ObjectModel;
using PelriMex.util;

namespace PelriMex.data
{
	public class AProductsResponse : AResponse
	{
		public Data data { get; set; }

		public class Data
		{
			public ObservableCollection<ProductData> products { get; set; }
		}

		public void Save()
		{
			AUtil.WriteXml<AProductsResponse>("products.xml", this);
		}

		public static AProductsResponse Load()
		{
			return AUtil.LoadXml<AProductsResponse>("products.xml");
		}

	}
}
