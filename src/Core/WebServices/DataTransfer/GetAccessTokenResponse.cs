/*
 * Response body with a success flag, an error text and an access token.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	public class GetAccessTokenResponse
	{
		public bool success { get; set; }

		public string error { get; set; }

		public string access_token { get; set; }
	}
}
