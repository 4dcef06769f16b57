/*
 * Response body that reports whether an abort request succeeded.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	public class AbortGameResponse
	{
		public bool success;
	}
}
