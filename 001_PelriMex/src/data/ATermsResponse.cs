/*
 * Response whose data holds a single url string for the terms.
 */
namespace PelriMex.data
{
	public class ATermsResponse : AResponse
	{
		public class Data
		{
			/// <summary>
			/// 利用規約の場所
			/// </summary>
			public string url { get; set; }
		}

		public Data data { get; set; }
	}
}
