/*
 * Pair of notification flags whose setters raise no change notifications.
 */
namespace PelriMex.data
{
	public class Settings : NotifyData
	{
		public bool is_notification_content { get; set; }
		public bool is_notification_alert { get; set; }
	}
}
