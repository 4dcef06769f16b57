using System;
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	/// <summary>
	/// Response Object for the end turn service
	/// </summary>
	public class EndTurnResponse
	{
		/// <summary>
		/// This reports whether the server accepted the end of the turn.
		/// </summary>
		public bool success;
	}
}
