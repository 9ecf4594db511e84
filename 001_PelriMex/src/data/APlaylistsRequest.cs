/*
 * Request carrying a collection of PlaylistData entries.
 */
using System.Collections.ObjectModel;

namespace PelriMex.data
{
	public class APlaylistsRequest : ARequest
	{
		public ObservableCollection<PlaylistData> playlists { get; set; }
	}
}
