/*
 * Request carrying five strings: code, price, signature, token and type.
 */
namespace PelriMex.data
{
	public class AVerifyRequest : ARequest
	{
		public string code { get; set; }
		public string price { get; set; }
		public string signature { get; set; }
		public string token { get; set; }
		public string type { get; set; }
	}
}
