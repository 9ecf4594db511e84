/*
 * Request carrying two notification flags and a nickname.
 */
namespace PelriMex.data
{
	public class APlayerSettingRequest : ARequest
	{
		public bool is_notify_content { get; set; }
		public bool is_notify_alert { get; set; }
		public string nickname { get; set; }
	}
}
