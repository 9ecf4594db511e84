/*
 * Names the menu destinations that a HomeMenuItem identifies through its Id.
 */
namespace PelriMex.data
{
	public enum MenuItemType
	{
		Home,
		Notifications,
		QrcodeReader,
		Qrcodes,
		Remove,
		Terms,
		Settings,
		Help,
		About,
		Playlists,
		PlaylistDetail,
		Move,
		Moving,
		Contacts,
		Contact,
		Shop,
		UrlReader
	}
}
