/*
 * User record with a uuid, points, settings, an api level and a moving state; the three constants
 * give the values 0, 1 and 2 for the int field is_moving.
 */
namespace PelriMex.data
{
	public class UserData : NotifyData
	{
		public const int MOVING_NONE = 0;
		public const int MOVING = 1;
		public const int MOVING_COMPLETE = 2;


		public string user_uuid { get; set; }
		public int is_moving { get; set; }
		public string moving_code { get; set; }
		public int api_level { get; set; }
		public int points { get; set; }
		public PsettingData psetting { get; set; }
	}
}
