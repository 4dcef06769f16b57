/*
 * Trigger action that ends the current mission as a success or a failure for a given team, plus
 * its loader. It caches the game's mission in RegisterWithGame and drops it in UnregisterFromGame,
 * so Execute only has a mission to end between those two calls. The loader defaults team to 0 and
 * success to true, and Save always writes both attributes.
 */
namespace GalsaNia.BW.Game.Core.Actions
{
	using GalsaNia.BW.Game.Core.Game;
	using GalsaNia.BW.Game.Core.Missions;
	using GalsaNia.BW.Game.Core.Resources;
	using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Core.Triggers;
	using GalsaNia.BW.Game.Core.Units;
	using GalsaNia.BW.Game.Core.Units.Modules;
	using GalsaNia.BW.Game.Core.Utils;

	using Pixelpracht.Geometry2D;

	using UnityEngine;
	using Action = GalsaNia.BW.Game.Core.Triggers.Action;

	public class EndMission : Action
	{
		private Mission _mission;

		public int Team { get; set; }
		public bool Success { get; set; }
		
		public override void RegisterWithGame (GameInstance game)
		{
			base.RegisterWithGame (game);
			
			_mission = game.Mission;
		}
		
		public override void UnregisterFromGame()
		{
			base.UnregisterFromGame ();
			_mission = null;
		}
		
		public override void Execute(IEventContext e)
		{
			// Success selects a MissionSucceded result, otherwise MissionFailed; both carry the
			// Team number.
			if(Success)
			{
				_mission.EndMission(new MissionSucceded(Team));
			}
			else
			{
				_mission.EndMission(new MissionFailed(Team));
			}
		}
	}

	public class EndMissionActionLoader : ILoader<Action>
	{
		#region ILoader<Action> implementation

		public Action Load (IGraphSerializer serializer)
		{
			if (serializer.GetAttribute("type", "") == "EndMission") {
				var actionInst = new EndMission() {
					Team = serializer.GetAttribute<int>("team", 0),
					Success = serializer.GetAttribute<bool>("success", true)
				};
				return actionInst;
			}
			return null;
		}
		
		public bool Save (Action item, IGraphSerializer serializer)
		{
			var conditionInst = item as EndMission;
			if (conditionInst != null)
			{
				serializer.SetAttribute("type", "EndMission");
				
				serializer.SetAttribute("team", conditionInst.Team);
				serializer.SetAttribute("success", conditionInst.Success);
				
				return true;
			}
			return false;
		}

		public Action CreateNew ()
		{
			var action = new EndMission();

			return action;
		}

		public string Name
		{
			get
			{
				return "End the mission";
			}
		}
		#endregion
	}
}
