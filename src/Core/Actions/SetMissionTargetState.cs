/*
 * Defines a trigger action that sets the state of a named target in the game's current mission. A
 * loader reads and writes its target name and state as serializer attributes. RegisterWithGame
 * must run before Execute, since Execute looks the target up in the mission captured there.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Game;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class SetMissionTargetState : Action
    {
        /// <summary>
        /// Captured in RegisterWithGame; null until then.
        /// </summary>
        Mission _mission;

        public MissionTarget.MissionState State { get; set; }
        public string TargetName { get; set; }

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _mission = game.Mission;
        }

        public SetMissionTargetState() : base() { }

        public override void Execute(IEventContext e)
        {
            // An empty name, which is also what Load produces when "target" is absent, makes
            // Execute do nothing.
            if (string.IsNullOrEmpty(this.TargetName))
                return;

            // Takes the first target whose name matches exactly; when none matches, nothing
            // changes and no error is raised.
            MissionTarget target = _mission.MissionTargets.FirstOrDefault(t => t.Name == this.TargetName);
            if (target != null)
                target.State = this.State;
        }

        public override string ToString()
        {
            return "Change State of " + this.TargetName + " to " + this.State;
        }
    }

    public class SetMissionTargetStateActionLoader : ILoader<Action>
    {
        public Action Load(Resources.IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") != "SetMissionTargetState")
                return null;

            // A missing "state" attribute loads as Hidden.
            return new SetMissionTargetState() { TargetName = serializer.GetAttribute("target", ""), State = serializer.GetAttribute<MissionTarget.MissionState>("state", MissionTarget.MissionState.Hidden) };
        }

        public bool Save(Action item, Resources.IGraphSerializer serializer)
        {
            SetMissionTargetState a = item as SetMissionTargetState;
            if (a != null)
            {
                serializer.SetAttribute("type", "SetMissionTargetState");
                serializer.SetAttribute("target", a.TargetName);
                // The state enum goes to the serializer as-is, and Load reads it back through the
                // generic GetAttribute for that enum type.
                serializer.SetAttribute("state", a.State);
                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new SetMissionTargetState();
        }

        public string Name
        {
            get { return "SetMissionTargetState"; }
        }
    }
}
