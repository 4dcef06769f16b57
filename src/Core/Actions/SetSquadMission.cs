/*
 * Trigger action that sets the mission of every squad with a given name, searching all AI player
 * agents. Its loader keeps the squad name and the mission as attributes.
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
	public class SetSquadMission : Action
	{
		private AiManager _ai;

		public string SquadName { get; set; }

		public override void RegisterWithGame( GameInstance game )
		{
			base.RegisterWithGame( game );
			_ai = game.Ai;
		}

		/// <summary>
		/// Each player agent's squad with that name gets the mission, and agents without one are
		/// skipped. RegisterWithGame must run first to supply the AI manager.
		/// </summary>
		public override void Execute( IEventContext e )
		{
			foreach( PlayerAgent player in _ai.PlayerAgents ) {
				Squad squad = player.GetSquad( SquadName );
				if( squad != null ) {
					squad.Mission = _mission;
				}
			}
		}

		private Squad.SquadMission _mission;
		public Squad.SquadMission Mission {
			get { return _mission; }
			set { _mission = value; }
		}

		public override string ToString()
		{
			return String.Format( "Set Mission of squad {0} to {1}", SquadName, _mission );
		}
	}

	public class SetSquadMissionActionLoader : ILoader<Action>
	{
		public Action Load( IGraphSerializer serializer )
		{
			string type = serializer.GetAttribute( "type", "" );
			if( type == "SetSquadMission" ) {
				// Without a mission attribute, the loaded action uses DefendSquadPosition.
				return new SetSquadMission() {
					SquadName = serializer.GetAttribute( "squad", "" ),
					Mission = serializer.GetAttribute( "mission", Squad.SquadMission.DefendSquadPosition )
				};
			} else {
				return null;
			}
		}

		/// <summary>
		/// Writes the same type, squad and mission keys that Load reads. Any other action type
		/// returns false and writes nothing.
		/// </summary>
		public bool Save( Action item, IGraphSerializer serializer )
		{
			var action = item as SetSquadMission;
			if( action != null ) {
				serializer.SetAttribute( "type", "SetSquadMission" );
				serializer.SetAttribute( "squad", action.SquadName );
				serializer.SetAttribute( "mission", action.Mission );
				return true;
			} else {
				return false;
			}
		}

		public Action CreateNew()
		{
			return new SetSquadMission();
		}

		public string Name { get { return "SetSquadMission"; } }
	}
}
