using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// Manages AI for a single player during a given turn. Maintains
	/// a model of that player's data.
	/// </summary>
	public class PlayerPerspective : AiPerspective
	{
		/// <summary>
		/// Player index used to pick the visibility layer and to decide who counts as an enemy.
		/// </summary>
		private readonly int _team;

		public PlayerPerspective( Game.GameInstance context, int team )
			: base( context )
		{
			_team = team;
		}

		public int Team
		{
			get { return _team; }
		}

		public void DoEndTurn()
		{
			// request to end the turn
			QueueOrder( new PlayerOrder( Game.Processor, PlayerOrder.ActionType.EndTurn ) );
			// queue up another request to begin the turn, so client will be notified when AI is no longer handling turn
			QueueOrder( new PlayerOrder(Game.Processor, PlayerOrder.ActionType.BeginTurn) );
		}

		/// <summary>
		/// Yields one HealBoon per HealUnit enter action, so an object with two heal actions
		/// appears twice; objects outside this team's visibility are never reported.
		/// </summary>
		public IEnumerable<Boon> Boons
		{
			get
			{
				foreach( var mapObject in Game.MapObjects.GetMapObjects() )
				{
					// if this is a boon (or potentially one)
					if( mapObject.Template.EnterActions != null )
					// but only if its visible!
					if( Game.Map.Visibility.GetLayer( _team ).IsVisible( mapObject.Position ) )
					foreach( var healAction in mapObject.CombinedEnterActions.OfType<HealUnit>() )
					yield return new HealBoon( mapObject.Position, healAction );
				}
			}
		}

		/// <summary>
		/// Excludes hidden units and units outside this team's visibility layer, so the AI only
		/// reacts to what the player could see.
		/// </summary>
		public IEnumerable<Unit> Enemies
		{
			get
			{
				foreach( var unit in Game.Units.GetUnitsOnMap() )
				if( unit.IsEnemy( _team ) && !unit.IsHidden && Game.Map.Visibility.GetLayer( _team ).IsVisible( unit.Placement.Position ) )
					yield return unit;
			}
		}

		/// <summary>
		/// Compute a distance field of hex distances. This does a Dijkstra search to find shortest path
		/// distance from all leaves to the requested starting hex (provided <paramref name="costProvider"/>
		/// returns a non-null value for the centerHex). If some neighbor can't be reached from the current hex, it is
		/// omitted from the distance field.
		/// 
		/// A min-heap is used for efficiency during processing.
		/// </summary>
		/// <param name="centerHex">The hex to start at</param>
		/// <param name="costProvider">The <see cref="INavNodeCostProvider"/> to use for determining the movement cost for entering a given hex.</param>
		public IEnumerable<FieldValue> ComputeDistanceField( Hex centerHex, INavNodeCostProvider costProvider )
		{
			// The flood spreads from the center hex outward; nodes it cannot reach keep an
			// infinite cost and are left out.
			var navigation = Game.Map.Navigation;
			navigation.Flood( centerHex, costProvider );
			// Every reached node, the center hex itself with distance 0 among them.
			var allNodes = navigation.Values.Where( navNode => navNode != null && navNode.CombinedCost != int.MaxValue ).ToList();
			foreach( var node in allNodes )
			{
				var value = new FieldValue { Field = node.Field, Value = node.CombinedCost };
				yield return value;
			}
		}
	}
}
