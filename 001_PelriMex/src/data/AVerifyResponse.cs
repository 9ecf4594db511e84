/*
 * Response type that adds no fields to AResponse.
 */
namespace PelriMex.data
{
	public class AVerifyResponse : AResponse
	{
	}
}
