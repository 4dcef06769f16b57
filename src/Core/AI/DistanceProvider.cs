using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// Nav cost provider for one unit's move zone: each hex costs its move cost as a percent of the
	/// unit's movement points, and the search is cut off past maxMoves full moves.
	/// </summary>
	public class DistanceProvider : INavNodeCostProvider
	{
		private MovementModule _moveModule;
		private readonly float _costToPercent;
		private readonly float _combinedCostLimit;
		private readonly Map _map;

		public DistanceProvider( MovementModule moveMod, Map map, int maxMoves )
		{
			_moveModule = moveMod;
			_map = map;

			var moveLimit = (float)_moveModule.MovementPoints;
			// A unit with 4 movement points gets 25, so a field of cost 2 enters at 50. Callers
			// must check MovementPoints > 0 first, as a zero limit makes this infinite.
			_costToPercent = 100f / moveLimit;
			// maxMoves 4 gives a limit of 400, that is four full moves of 100 each.
			_combinedCostLimit = maxMoves * 100;
		}

		public bool Validate( Hex lastHex, Hex fromHex, Hex nextHex )
		{
			return true;
		}

		public bool IsValidEndPoint( Hex pos ) { return true; }

		private bool IsTransitionPossible( Hex fromHex, Hex nextHex )
		{
			// we can always move on streets even if grounds don't match.
			if( _map.Streets[fromHex] > 0 && _map.Streets[nextHex] > 0 ) {
				return true;
			}

			var fromId = _map.Grounds[fromHex];
			var toId = _map.Grounds[nextHex];
			var cost = _moveModule.MoveCostProvider.GetTransitCost( fromId, toId );

			// an invalid cost means we canNOT move FROM this ground TO the next ground.
			if( cost < 0 ) {
				return false;
			}

			return true;
		}

		public int GetNodeEntryCost( Hex nextHex, int combinedCost, Hex fromHex )
		{
			// A hex reached past the limit returns -1, which stops the search here, so the zone
			// stays within maxMoves moves.
			if( combinedCost > _combinedCostLimit ) {
				return -1;
			}

			if( !IsTransitionPossible( fromHex, nextHex ) ) {
				return -1;
			}

			// figure out where we are going to.
			int fieldCost;
			var street = _map.Streets[nextHex];
			if( street > 0 ) {
				// Streets override the ground's move cost, so a road across rough ground costs the
				// street's rate.
				var def = _map.Streets.StreetDefintions.GetEntry( street );
				fieldCost = def.MovecostID;
			} else {
				fieldCost = _map.Grounds.GetGroundDefinitionOfField( nextHex ).MovecostID;
			}

			// we could move there, but how much does it cost?
			var entryCost = _moveModule.MoveCostProvider.GetCost( fieldCost );
			if( entryCost < 0 ) {
				return -1;
			}
			// Truncated to int, so fractional costs are rounded down on each step.
			return (int)( entryCost * _costToPercent );
		}
	}
}
