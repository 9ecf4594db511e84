/*
 * Request carrying a single PlaylistData with its name and contents.
 */
namespace PelriMex.data
{
	public class APlaylistRequest : ARequest
	{
		public PlaylistData data { get; set; } 
	}
}
