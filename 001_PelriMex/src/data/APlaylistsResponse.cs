/*
 * Holds a list of playlists under data and saves or loads the whole response as playlists.xml
 * through AUtil's XML helpers.
 */
using System.Collections.ObjectModel;
using PelriMex.util;

namespace PelriMex.data
{
	public class APlaylistsResponse : AResponse
	{

		public Data data { get; set; }

		public class Data
		{
			public ObservableCollection<PlaylistData> playlists { get; set; }
		}

		public void Save()
		{
			AUtil.WriteXml<APlaylistsResponse>("playlists.xml", this);
		}

		public static APlaylistsResponse Load()
		{
			return AUtil.LoadXml<APlaylistsResponse>("playlists.xml");
		}
	}
}
