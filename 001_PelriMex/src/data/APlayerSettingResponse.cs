/*
 * Response whose payload is a PsettingData with notification flags and nickname.
 */
namespace PelriMex.data
{
	public class APlayerSettingResponse : AResponse
	{

		public PsettingData data { get; set; }
	}
}
