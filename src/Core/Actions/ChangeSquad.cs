/*
 * Trigger action that moves every unit matching a unit filter into the squad with a given name,
 * through the AI manager. Its loader keeps the squad name as an attribute and the filter as a
 * "filter" child node handled by FilterFactory.
 */
using System;
using System.Linq;
using System.ComponentModel; // for BrowsableAttribute
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.AI;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ChangeSquad : Action
	{
		private AiManager _ai;
		private UnitManager _unitManager;

		/// <summary>
		/// Hidden from property grids through BrowsableAttribute. The loader sets it from the
		/// "filter" child node.
		/// </summary>
		[Browsable( false )]
		public IUnitFilter UnitFilter { get; set;  }
		public string SquadName { get; set;  }

		public ChangeSquad()
		{
		}

		public override void RegisterWithGame( GameInstance game )
		{
			base.RegisterWithGame( game );
			_ai = game.Ai;
			_unitManager = game.Units;
		}

		/// <summary>
		/// Tests every unit the unit manager returns against UnitFilter and hands each match to the
		/// AI manager with SquadName. Both managers come from RegisterWithGame.
		/// </summary>
		public override void Execute( IEventContext context )
		{
			var affectedUnits = _unitManager.GetUnits()
				.Where( each => UnitFilter.Match( each ) );
			foreach( var each in affectedUnits ) {
				_ai.ChangeSquad( each, SquadName );
			}
		}

		public override string ToString()
		{
			return String.Format("Change Squad of unit matching \"{0}\" to {1}", UnitFilter, SquadName);
		}
	}

	public class ChangeSquadActionLoader : ILoader<Action>
	{
		public Action Load( IGraphSerializer actionNode )
		{
			string type = actionNode.GetAttribute( "type", "" );
			if( type == "ChangeSquad" ) {
				ChangeSquad action = new ChangeSquad();
				action.SquadName = actionNode.GetAttribute( "squad", "" );

				// The filter is read from a child node rather than an attribute, matching what
				// Save writes.
				IGraphSerializer filterNode = actionNode.GetChildNode( "filter" );
				action.UnitFilter = FilterFactory.CreateUnitFilter( filterNode );

				return action;
			} else {
				return null;
			}
		}

		public bool Save( Action action, IGraphSerializer actionNode )
		{
			var changeSquadAction = action as ChangeSquad;
			if( changeSquadAction != null ) {
				actionNode.SetAttribute( "type", "ChangeSquad" );
				actionNode.SetAttribute( "squad", changeSquadAction.SquadName );
				IGraphSerializer filterNode = actionNode.CreateChildNode( "filter" );
				FilterFactory.SaveIUnitFilter( filterNode, changeSquadAction.UnitFilter );
				return true;
			} else {
				return false;
			}
		}

		public Action CreateNew()
		{
			return new ChangeSquad();
		}

		public string Name { get { return "Change Squad"; } }
	}
}
