/*
 * Trigger action that sets every squad with a given name to Active, searching all AI player
 * agents. Its loader reads and writes it as an action node with type and squad attributes.
 */
using System;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.AI;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Resources;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ActivateSquad : Action
	{
		private AiManager _ai;

		public string SquadName { get; set; }

		public ActivateSquad()
		{
		}

		/// <summary>
		/// Must run before Execute, which reads the AI manager stored here.
		/// </summary>
		public override void RegisterWithGame( GameInstance game )
		{
			base.RegisterWithGame( game );
			_ai = game.Ai;
		}

		public override void Execute( IEventContext context )
		{
			// A name can match a squad in several player agents, and each one found is activated.
			// A name with no match changes nothing.
			foreach( PlayerAgent player in _ai.PlayerAgents ) {
				Squad squad = player.GetSquad( SquadName );
				if( squad != null ) {
					squad.State = Squad.SquadState.Active;
				}
			}
		}

		public override string ToString()
		{
			return String.Format( "Activate Squad {0}", SquadName );
		}
	}

	public class ActivateSquadActionLoader : ILoader<Action>
	{
		public Action Load( IGraphSerializer actionNode )
		{
			// Any other type yields null, which leaves the node for another loader. A missing
			// squad attribute becomes an empty name.
			string type = actionNode.GetAttribute( "type", "" );
			if( type == "ActivateSquad" ) {
				return new ActivateSquad()
				{
					SquadName = actionNode.GetAttribute( "squad", "" )
				};
			} else {
				return null;
			}
		}

		public bool Save( Action action, IGraphSerializer actionNode )
		{
			var activateSquadAction = action as ActivateSquad;
			if( activateSquadAction != null ) {
				actionNode.SetAttribute( "type", "ActivateSquad" );
				actionNode.SetAttribute( "squad", activateSquadAction.SquadName );
				return true;
			} else {
				return false;
			}
		}

		public Action CreateNew()
		{
			return new ActivateSquad();
		}

		public string Name { get { return "Activate Squad"; } }
	}
}
