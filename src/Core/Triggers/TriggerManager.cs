using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers.Conditions;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Triggers
{
    /// <summary>
    /// Loads, saves and manages the game's triggers.
    /// </summary>
    public class TriggerManager : IMapLoader
    {
        /// <summary>
        /// These node and attribute names define the stored map format, and both LoadMap and
        /// SaveMap use them, so renaming one leaves existing maps unreadable.
        /// </summary>
        private const string NodeNameTriggeredAction = "triggeredAction";
        private const string NodeNameTrigger = "trigger";
        private const string NodeNameCondition = "condition";
        private const string NodeNameAction = "action";

        private const string NodeNameName = "name";

        #region Triggers / Events

        /// <summary>
        /// Raised by SendEvent with the event name; if nothing is subscribed, the event is dropped.
        /// </summary>
        public event EventHandler<NamedEventEventArgs> NamedEventOccurred;

        #endregion

        private readonly GameInstance _game;
        /// <summary>
        /// A LinkedList keeps insertion order, so triggers are registered, cleared in reverse, and
        /// saved in the order they were added or loaded.
        /// </summary>
        private readonly LinkedList<Trigger> _triggers;

        /// <summary>
        /// Indicates whether the Game has been started.
        /// Initially false. Is set to true given GameStarted event.
        /// Is set to false when GameStopped event is brodcasted
        /// </summary>        
        private bool _gameRunning;

        /// <summary>
        /// Initialize a new <see cref="TriggerManager"/> instance.
        /// </summary>
        /// <param name="game"></param>
        public TriggerManager(GameInstance game)
        {
            this._game = game;
            this._gameRunning = false;
            this._triggers = new LinkedList<Trigger>();

            // Triggers added before GameStarted are registered when it fires; Add registers later
            // ones at once, so each trigger is registered exactly once.
            _game.Processor.GameStarted += Processor_GameStarted;
            _game.Processor.GameStopped += Processor_GameStopped;
        }

        public IEnumerable<Trigger> Triggers
        {
            get { return _triggers; }
        }

        #region Private voids

        private void Processor_GameStopped(object sender, EventArgs e)
        {
            // Stopping the game disposes and drops every trigger, so starting again needs a fresh
            // LoadMap.
            Clear();
            _gameRunning = false;
        }

        private void Processor_GameStarted(object sender, EventArgs e)
        {
            _gameRunning = true;
            Logger.Log("Registering triggers with started Game", LogLevel.Log);
            // Registers every trigger held at start; each then hooks its own game events.
            foreach (var trigger in Triggers)
            {
                trigger.RegisterWith(_game);
            }
        }
        #endregion

        #region Map loading / saving

        /// <summary>
        /// Deserializes the game's triggers from <paramref name="element"/> and adds them.
        /// All triggers currently managed by this instance will be removed.
        /// </summary>
        /// <param name="element">A XML element representing a section of the game's map. Must not be null.</param>
        /// <exception cref="System.Xml.XmlException">If an error occurs while loading the triggers</exception>
        public void LoadMap(IGraphSerializer element)
        {
            Logger.Log("Loading triggers", LogLevel.Log);
            // Existing triggers are disposed before the new ones are added, so loading twice never
            // leaves duplicates hooked up.
            Clear();

            IEnumerable<Trigger> triggers = DeserializeTriggers(element);
            foreach (Trigger trigger in triggers)
                Add(trigger);
        }

        /// <summary>
        /// Returns a deferred LINQ query: nodes are read and Trigger objects built only when it is
        /// enumerated, and each enumeration builds new instances.
        /// </summary>
        public IEnumerable<Trigger> DeserializeTriggers(IGraphSerializer element)
        {
            IEnumerable<IGraphSerializer> triggeredActionNodes = element.GetChildNodes(NodeNameTriggeredAction);
            // A missing count attribute reads as -1, matching what SerializeTriggers omits.
            // Actions are built first because Trigger takes them in its constructor.
            IEnumerable<Trigger> triggers = triggeredActionNodes.Select(each => new
                                                                                    {
                                                                                        TriggeredActionNode = each,
                                                                                        TriggerNode = each.GetChildNode(NodeNameTrigger),
                                                                                        ConditionNode = each.GetChildNode(NodeNameCondition),
                                                                                        ActionNodes = each.GetChildNodes(NodeNameAction),
                                                                                        Name = each.GetAttribute(NodeNameName, string.Empty)
                                                                                    }).Select(each => new Trigger(ActionFactory.FromXml(each.ActionNodes, false))
                                                                                                        {
                                                                                                            TriggerCount = each.TriggeredActionNode.GetAttribute("count", -1),
                                                                                                            TriggerEvent = _game.EventLoaders.Load(each.TriggerNode),
                                                                                                            Condition = ConditionFactory.FromXml(each.ConditionNode),
                                                                                                            Name = each.Name
                                                                                                        });
            return triggers;
        }

        /// <summary>
        /// Adds the trigger.
        /// </summary>
        /// <param name="action">The trigger to add</param>
        public void Add(Trigger action)
        {
            // When a match is already running, a trigger added mid-game is registered now, or it
            // would never fire.
            _triggers.AddLast(action);

            if (_gameRunning)
            {
                action.RegisterWith(_game);
            }
        }

        /// <summary>
        /// Removes the trigger.
        /// </summary>
        /// <param name="action">The trigger to remove.</param>
        public void Remove(Trigger action)
        {
            // The trigger is disposed whether or not it was in the list.
            _triggers.Remove(action);
            action.Dispose();
        }

        /// <summary>
        /// Removes all triggers.
        /// </summary>
        public void Clear()
        {
            // Removes from the tail, so disposal runs in reverse order of addition, and each
            // trigger is unlinked before its Dispose runs.
            while (Triggers.Any())
            {
                var trigger = _triggers.Last.Value;
                _triggers.RemoveLast();
                trigger.Dispose();
            }
        }

        /// <summary>
        /// <para>Saves all currently managed triggers. If this instance is empty,
        /// no element will be written to <paramref name="element"/> at all.</para>         
        /// </summary>
        /// <param name="element">The XML element to which the triggers are saved. Must not be null.</param>
        /// <exception cref="System.Xml.XmlException">
        /// If an error occurs writing the triggers to <paramref name="element"/>
        /// </exception>
        public void SaveMap(IGraphSerializer element)
        {
            SerializeTriggers(element, this.Triggers);
        }

        public void SerializeTriggers(IGraphSerializer element, IEnumerable<Trigger> triggers)
        {
            foreach (var trigger in triggers)
            {
                //create the triggeredAction node, which will contain all the nested nodes
                var actionNode = element.CreateChildNode(NodeNameTriggeredAction);
                // -1 is the value read back when count is absent, so leaving it out still
                // round-trips to -1.
                if (trigger.TriggerCount != -1)
                {
                    actionNode.SetAttribute("count", trigger.TriggerCount);
                }
                actionNode.SetAttribute(NodeNameName, trigger.Name);

                var triggerNode = actionNode.CreateChildNode(NodeNameTrigger);
                _game.EventLoaders.Save(trigger.TriggerEvent, triggerNode);

                // A trigger without a condition is saved with no condition element.
                if (trigger.Condition != null)
                {
                    var conditionNode = actionNode.CreateChildNode(NodeNameCondition);
                    ConditionFactory.Save(trigger.Condition, conditionNode);
                }

                // Actions go directly under the triggeredAction node, where DeserializeTriggers
                // reads the action children.
                ActionFactory.Save(trigger.Actions, actionNode);
            }
        }

        #endregion

        #region Trigger / Event handling

        /// <summary>
        /// Raises NamedEventOccurred with p as the event name.
        /// </summary>
        internal void SendEvent(string p)
        {
            if (NamedEventOccurred != null)
            {
                NamedEventOccurred(this, new NamedEventEventArgs(p));
            }
        }

        #endregion
    }
}
