/*
 * Tag holding a single name, with no notifying setters.
 */
namespace PelriMex.data
{
	/**
	 * タグ
	 */
	public class TagData : NotifyData
	{
		public string name { get; set; }
	}
}
