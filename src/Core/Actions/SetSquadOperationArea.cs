/*
 * Defines a trigger action that moves the operation area center of every squad with a given name,
 * across all AI player agents. A loader stores the squad name and center as "squad", "x" and "y"
 * attributes. RegisterWithGame must run before Execute to capture the AI manager.
 */
using System;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.AI;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class SetSquadOperationArea : Action
    {
        /// <summary>
        /// Set in RegisterWithGame; Execute depends on it.
        /// </summary>
        AiManager _ai;

        public Hex CenterHex { get; set; }
        public string SquadName { get; set; }

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _ai = game.Ai;
        }

        public SetSquadOperationArea() : base() { }

        public override void Execute(IEventContext e)
        {
            Hex center = this.CenterHex;
            // A center equal to default(Hex), or with a negative coordinate, counts as unset, and
            // the hex comes from the event context instead. For example, a node without x or y
            // loads as (-1, -1) and lands here.
            if (this.CenterHex == default(Hex) || this.CenterHex.X < 0 || this.CenterHex.Y < 0)
                center = e.GetValue<Hex>();


            // Each agent holding a squad by that name gets the same center; agents without such a
            // squad are skipped.
            foreach (var agent in _ai.PlayerAgents)
            {
                Squad s = agent.GetSquad(this.SquadName);
                if (s != null)
                    s.OperationAreaCenter = center;
            }

        }

        public override string ToString()
        {
            // Shows the configured CenterHex, not the hex resolved from the context at execution
            // time.
            return String.Format("Set Operation Area of squad {0} to {1}", this.SquadName, this.CenterHex);
        }
    }

    public class SetSquadOperationAreaActionLoader : ILoader<Action>
    {
        public Action Load(Resources.IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") != "SetSquadOperationArea")
                return null;

            // Each coordinate defaults to -1 on its own, so a node missing only y still falls back
            // to the context hex in Execute.
            return new SetSquadOperationArea() { SquadName = serializer.GetAttribute("squad", ""), CenterHex = new Hex(serializer.GetAttribute<int>("x", -1), serializer.GetAttribute<int>("y", -1)) };
        }

        public bool Save(Action item, Resources.IGraphSerializer serializer)
        {
            SetSquadOperationArea a = item as SetSquadOperationArea;
            if (a != null)
            {
                serializer.SetAttribute("type", "SetSquadOperationArea");
                serializer.SetAttribute("squad", a.SquadName);
                serializer.SetAttribute("x", a.CenterHex.X);
                serializer.SetAttribute("y", a.CenterHex.Y);
                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new SetSquadOperationArea();
        }

        public string Name
        {
            get { return "SetSquadOperationArea"; }
        }
    }
}
