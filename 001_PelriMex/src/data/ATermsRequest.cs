/*
 * Request type that adds no fields to ARequest.
 */
namespace PelriMex.data
{
	public class ATermsRequest : ARequest
	{
	}
}
