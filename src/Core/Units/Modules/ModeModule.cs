/*
 * Gives a unit named modes, each with an aura, an animation, an optional skill, a hidden flag and
 * a map from event names to target modes, and switches between them. A switch removes the previous
 * aura, applies the new one, plays the mode's animation and then hides or unhides the unit.
 * Transitions fire from the "interact" self-interaction, which spends a joker action, and from
 * UnitEffectOrder orders whose Effect names an event. The current mode name is the shared state,
 * saved and restored through the game-state methods. All modes, including the start mode, must be
 * added before Init, because Init looks up the start mode.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class ModeModule : Module, IUnitSkillProvider, IUnitSelfInteractionProvider, IGamestateListener
    {
        public class Mode
        {
            public string name;
            public string aura;
            public string animation;
            public UnitSkill skill;
            public bool hiddenMode;
            public string eventName;
            /// <summary>
            /// Maps an event name to a target mode name and stays null until the first
            /// AddTransition.
            /// </summary>
            public Dictionary<string, string> transitions;

            public Mode(string newMode, string aura, string animation, bool hiddenMode)
            {
                this.hiddenMode = hiddenMode;
                name = newMode;
                this.aura = aura;
                this.animation = animation;
            }

            public void AddTransition(string eventName, string newMode)
            {
                if (transitions == null)
                {
                    transitions = new Dictionary<string, string>();
                }
                // Dictionary.Add throws if the same event name is added twice for one mode.
                transitions.Add(eventName, newMode);
            }
        }

        private Dictionary<string, Mode> _modes;
        /// <summary>
        /// Holds a mode name, not a Mode, and every lookup goes through GetMode.
        /// </summary>
        private string _currentMode;
        /// <summary>
        /// The aura applied for the current mode, kept so the next switch can remove it.
        /// </summary>
        private Aura _currentAura;
        public string CurrentModeName
        {
            get { return _currentMode; }
            // The setter runs the full switch with playInstantly false, and an unknown name throws
            // from GetMode.
            set { setMode(GetMode(value), false); }
        }

        public IEnumerable<string> ModeNames
        {
            get { return _modes.Keys; }
        }

        public ModeModule(string startMode)
        {
            _modes = new Dictionary<string, Mode>();
            // Only the name is stored here; the start mode's aura is applied in Init, and its
            // animation and hidden state are not applied there.
            _currentMode = startMode;
        }

        private ActionModule _actionModule;

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            // May be null, and CanSelfInteract treats a missing action module as having no joker
            // action.
            _actionModule = moduleContainer.FindFirst<ActionModule>();
            // Registering here lets UnitEffectOrder orders run through the container's
            // ExecuteOrder reach this module.
            Container.RegisterCallback<UnitEffectOrder>(ExecuteUnitEffectOrder);
            _currentAura = Container.Unit.Manager.ApplyAuraOnUnit(GetMode(_currentMode).aura, Container.Unit, false);
        }


        public CanInteractResult CanSelfInteract()
        {
            Mode currentModeOb = GetMode(_currentMode);

            // The hidden check comes first. For example, if "interact" leads to a hidden mode and
            // the unit may not hide at its position, the result is ENEMIES_IN_SENSOR_RANGE even
            // when a joker is available.
            if (currentModeOb.transitions != null && currentModeOb.transitions.ContainsKey("interact"))
            {
                Mode newMode = GetMode(currentModeOb.transitions["interact"]);
                if (newMode.hiddenMode && !Container.Unit.MayHideOn(Container.Unit.Placement.Position))
                {
                    return new CanInteractResult(false, CannotInteractReason.ENEMIES_IN_SENSOR_RANGE);
                }
            }

            // A mode with no "interact" transition still reports interaction as possible when a
            // joker action exists.
            bool result = _actionModule != null && _actionModule.HasAction(ActionType.Joker);

            if (!result)
            {
                return new CanInteractResult(result, CannotInteractReason.NO_JOKER_ACTION);
            }
            return new CanInteractResult(result, CannotInteractReason.NONE);
        }

        public bool SelfInteract()
        {
            return UseDefaultSelfInteraction();
        }

        public void CollectSkills(List<IUnitSkill> result)
        {
            var skill = GetMode(_currentMode).skill;
            if (skill != null)
            {
                result.Add(skill);
            }
        }

        /// <summary>
        /// The skill callback only builds an order from the unit onto itself and returns it without
        /// running it.
        /// </summary>
        private Order UseSkill()
        {
            var result = new UnitInteractOrder(Container.Unit, Container.Unit);
            return result;
        }

        private bool UseDefaultSelfInteraction()
        {
            if (!CanSelfInteract().Possible)
            {
                return false;
            }

            Logger.Log("UseDefaultSelfInteraction", LogLevel.Log);
            //use your Joker Action
            var action = _actionModule.UseAction(ActionType.Joker);
            if (action != null)
            {
                Logger.Log("used action", LogLevel.Log);
                // Returns true once the action is used, whether or not a transition fired.
                UnitEventOccured("interact");
                return true;
            }

            return false;
        }

        public void AddMode(Mode mode)
        {
            // Dictionary.Add throws when a mode with the same name is already registered.
            _modes.Add(mode.name, mode);
        }

        public void AddSkill(string modeName, string title, string text, string icon)
        {
            Mode mode = GetMode(modeName);
            // Replaces any skill the mode already had, and an unknown mode name throws.
            mode.skill = new UnitSkill(title, text, icon, false, UseSkill);
        }

        private Mode GetMode(string name)
        {
            if (!_modes.ContainsKey(name))
            {
                // Callers get an exception for unknown names rather than a null Mode.
                throw new System.Exception("Key not found: " + name);
            }
            return _modes[name];
        }

        private void setMode(Mode mode, bool playInstantly)
        {
            //remove old aura
            if (_currentAura != null)
            {
                // The old aura goes before the new one is applied, so at most one mode aura is on
                // the unit.
                Container.Unit.RemoveAura(_currentAura);
            }

            //set name
            _currentMode = mode.name;


            //add new aura and save reference to it
            _currentAura = Container.Unit.Manager.ApplyAuraOnUnit(mode.aura, Container.Unit, false);

            // VisualizeCurrentMode looks the mode up by _currentMode, so the name must be updated
            // before this call.
            VisualizeCurrentMode(playInstantly);
        

            //hide if necessary (also manages visual)
            if (mode.hiddenMode)
            {
                Container.Unit.Hide();
            }
            else
            {
                Container.Unit.UnHide();
            }
        }

        public void VisualizeCurrentMode(bool playInstantly)
        {
            Mode mode = GetMode(_currentMode);
            var visualisation = Container.FindFirst<VisualisationModule>();
            // No animation plays when the unit has no VisualisationModule or the mode's animation
            // is empty.
            if (visualisation != null && !string.IsNullOrEmpty(mode.animation))
            {
                visualisation.PlaySpecialAnimation(mode.animation, playInstantly);
            }
        }


        public void LoadGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer modeElement = unitNode.GetChildNode("mode");
            // Without a "mode" child, the current mode is kept. With one, the switch plays
            // instantly, and an empty or unknown name throws.
            if (modeElement != null)
            {
                string newModeName = modeElement.GetAttribute("mode", "");
                setMode(GetMode(newModeName), true);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer moduleElement = unitNode.CreateChildNode("mode");
            // Only the mode name is saved, and the aura and hidden state are rebuilt from it when
            // loading.
            moduleElement.SetAttribute("mode", _currentMode);
        }

        private bool UnitEventOccured(string eventName)
        {
            Mode modeObject = GetMode(_currentMode);
            // For example, in mode "open" with the transition close→"closed", the event "close"
            // switches to "closed" and returns true, while "fire" returns false and changes
            // nothing.
            if (modeObject != null && modeObject.transitions != null && modeObject.transitions.ContainsKey(eventName))
            {
                Logger.Log("transition " + modeObject.transitions[eventName], LogLevel.Log);
                setMode(GetMode(modeObject.transitions[eventName]), false);
                return true;
            }
            return false;
        }

        private bool ExecuteUnitEffectOrder(UnitEffectOrder o)
        {
            // The order's Effect string serves as the event name, and the result tells the
            // container whether the order was handled.
            return UnitEventOccured(o.Effect);
        }

    }
}
