using System;
using GalsaNia.BW.Game.Core.Model;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	/// <summary>
	/// Request Object for the end turn service
	/// </summary>
	public class EndTurnRequest
	{
		/// <summary>
		/// This names the turn to close. It is the same id used by LogOrders and GetOrders.
		/// </summary>
		public int turnId;
	}
}
