/*
 * Sort option pairing a display name with a sort field and a descending flag.
 */
namespace PelriMex.data
{
	public class SortData : NotifyData
	{
		public string name { get; set; }
		public string sortBy { get; set; }
		public bool sortDesc { get; set; }
	}
}
