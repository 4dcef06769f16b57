/*
 * Keeps a unit's actions as cooldown counters, one per template, plus a sleep flag. A registered
 * SleepOrder callback toggles sleep. Using an action wakes the unit, and the end of a turn also
 * clears sleep. TurnEnded also counts every cooldown down by one and raises ActionRefreshed.
 * Lookups accept a Joker action in place of any requested type but prefer an exact match. Saved
 * state holds only actions whose cooldown is nonzero or whose type differs from its template,
 * keyed by array index, so Actions must stay index-aligned with the templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class ActionModule : Module, IGameProcessorListener, IGamestateListener
    {
        /// <summary>
        /// Kept so save and load can compare each action with the type it started with; entry i
        /// here describes Actions[i].
        /// </summary>
        private ActionTemplate[] _actionTemplates;

        public ActionModule(ActionTemplate[] actionTemplates)
        {
            _actionTemplates = actionTemplates;
            Action[] actions = new Action[actionTemplates.Length];
            int i = 0;
            foreach (ActionTemplate template in actionTemplates)
            {
                Action action = new Action();
                action.Type = template.Type;
                // With a cooldown of 1, a used action gets CooldownLeft 1, and the next TurnEnded
                // brings it back to 0.
                action.Cooldown = 1;
                action.CooldownLeft = 0;
                actions[i++] = action;
            }
            Actions = actions;
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            // Init must run before a SleepOrder reaches this container, or no handler toggles
            // sleep.
            moduleContainer.RegisterCallback<SleepOrder>(ExecuteSleepOrder);
        }

        private bool ExecuteSleepOrder(SleepOrder order)
        {
            // A toggle, so a second order undoes the first; the handler reports success either
            // way.
            IsSleeping = !IsSleeping;
            if (SleepToggled != null)
            {
                SleepToggled(this, new EventArgs());
            }
            return true;
        }

        /// <summary>
        /// Raises SleepToggled even when the unit was already awake.
        /// </summary>
        private void WakeUp()
        {
            IsSleeping = false;
            if (SleepToggled != null)
            {
                SleepToggled(this, new EventArgs());
            }
        }

        public void TurnStarted(Player player, bool isRestart)
        {
        }

        public void TurnEnded(Player player)
        {
            // Sleep is cleared here without raising SleepToggled.
            IsSleeping = false;
            RefreshActions();
        }

        private void RefreshActions()
        {
            foreach (Action action in Actions)
            {
                // Counts down only while positive, so cooldowns never go below zero.
                if (action.CooldownLeft > 0)
                {
                    action.CooldownLeft--;
                }
            }
            if (ActionRefreshed != null)
            {
                ActionRefreshed(this, new EventArgs());
            }
        }

        public bool IsActive()
        {
            // A sleeping unit reports inactive even when it has ready actions.
            if (IsSleeping)
            {
                return false;
            }
            foreach (Action action in Actions)
            {
                if (action.IsReady())
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<Action> AvailableActions
        {
            get 
            { 
                // Filtered lazily, so each enumeration reflects the cooldowns at that moment.
                return Actions.Where(action => action.IsReady());
            }
        }

        public bool HasAction(ActionType type)
        {
            foreach (Action action in Actions)
            {
                // A ready Joker satisfies any requested type.
                if (action.Type == type || action.Type == ActionType.Joker)
                {
                    if (action.IsReady())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A ready exact match replaces a Joker picked earlier, and a Joker is taken only while
        /// nothing is chosen yet. For example, with ready [Joker, Move] and a request for Move, the
        /// Joker is taken first and then swapped for Move; with [Move, Joker], Move is kept.
        /// Returns null when no ready action matches.
        /// </summary>
        public Action GetBestActionForType(ActionType type)
        {
            Action bestAction = null;
            foreach (Action action in Actions)
            {
                if (action.IsReady())
                {
                    if (action.Type == type)
                    {
                        if (bestAction == null || bestAction.Type == ActionType.Joker)
                        {
                            bestAction = action;
                        }
                    }
                    else if (action.Type == ActionType.Joker && bestAction == null)
                    {
                        bestAction = action;
                    }
                }
            }
            return bestAction;
        }

        public void UseAllActions()
        {
            WakeUp();
            foreach (Action action in Actions)
            {
                // Every action gets its full cooldown, whether it was ready or not.
                action.CooldownLeft = action.Cooldown;
            }

            if (ActionUsed != null)
            {
                ActionUsed(this, EventArgs.Empty);
            }
        }

        public Action UseAction(ActionType type)
        {
            // The unit wakes even when no matching action is found and null is returned.
            WakeUp();
            Action action = GetBestActionForType(type);
            if (action != null)
            {
                action.CooldownLeft = action.Cooldown;
                if (ActionUsed != null)
                {
                    ActionUsed(this, EventArgs.Empty);
                }
                return action;
            }
            return null;
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {
            var actions = unitNode.GetChildNode("action");
            if (actions != null)
            {
                foreach (var entry in actions.GetChildNodes("action"))
                {
                    // A missing idx falls back to 0 and a missing cd to 0; an idx outside Actions
                    // throws.
                    int index = entry.GetAttribute("idx", 0);
                    int cooldown = entry.GetAttribute("cd", 0);
                    // Without a type attribute the template's type is used; actions with no entry
                    // keep their current values.
                    ActionType type = entry.GetAttribute("type", _actionTemplates[index].Type);
                    Actions[index].CooldownLeft = cooldown;
                    Actions[index].Type = type;
                }
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            var actions = unitNode.CreateChildNode("action");
            for (int i = 0; i < Actions.Length; i++)
            {
                // Unchanged actions are skipped, which matches LoadGameState leaving unlisted
                // actions as they are.
                if (Actions[i].CooldownLeft != 0 || _actionTemplates[i].Type != Actions[i].Type)
                {
                    var entry = actions.CreateChildNode("action");
                    entry.SetAttribute("cd", Actions[i].CooldownLeft);
                    entry.SetAttribute("idx", i);
                    entry.SetAttribute("type", Actions[i].Type);
                }
            }
        }

        internal void ChangeAction(ActionType from, ActionType to)
        {
            // Only the first action of the from type changes, and no event is raised.
            foreach (Action action in Actions)
            {
                if (action.Type == from)
                {
                    action.Type = to;
                    break;
                }
            }
        }

        public event EventHandler<EventArgs> ActionRefreshed;
        public event EventHandler<EventArgs> ActionUsed;
        public event EventHandler<EventArgs> SleepToggled;

        public Action[] Actions { get; private set; }

        public bool IsSleeping { get; private set; }
    }
}
