/*
 * Response whose payload is a single PlaylistData.
 */
namespace PelriMex.data
{
	public class APlaylistResponse : AResponse
	{
		public PlaylistData data { get; set;}
	}
}
