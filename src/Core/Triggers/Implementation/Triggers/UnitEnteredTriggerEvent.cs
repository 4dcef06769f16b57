using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.EventArguments;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    /// <summary>
    /// Ereignis das feuert wenn eine Einheit eine bestimmte Position betritt.
    /// </summary>
    public class UnitEnteredTriggerEvent : TriggerEvent
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public UnitEnteredTriggerEvent()
        {
            Distance = 0;
        }

        /// <summary>
        /// Event beim registrieren.
        /// </summary>
        /// <param name="game"></param>
        public override void RegisterWithGame(Game.GameInstance game)
        {
            _map = game.Map;
            _map.Trigger.Global.UnitEntered += OnUnitEnetered;
            Logger.Log("UnitEnteredTriggerEvent registered!", LogLevel.Log);
        }

        /// <summary>
        /// Event beim deregistrieren.
        /// </summary>
        public override void UnregisterFromGame()
        {
            if (_map == null)
            {
                return;
            }
            _map.Trigger.Global.UnitEntered -= OnUnitEnetered;
            _map = null;
            Logger.Log("Unregistered UnitEnteredTriggerEvent!", LogLevel.Log);
        }

        /// <summary>
        /// Eventhandler für überprüfung.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnitEnetered(object sender, UnitFieldEventArgs e)
        {
            // Without a filter, every unit matches.
            bool unitOk = _unitFilter != null && _unitFilter.Match(e.Unit) || _unitFilter == null;
            bool hexOk = true;
            // An empty hex set matches every field.
            if (_validHexes.Count > 0)
            {
                // With Distance greater than 0, a field within that many hexes of any valid hex
                // counts. With 0, the field must be listed exactly.
                if (Distance > 0)
                {
                    hexOk = false;
                    foreach (var each in _validHexes)
                    {
                        if (each.Distance(e.Field) <= Distance)
                        {
                            hexOk = true;
                        }
                    }
                }
                else
                {
                    hexOk = _validHexes.Contains(e.Field);
                }
            }
            if (unitOk && hexOk)
            {
                Logger.Log("Unit " + e.Unit.Id + " activated trigger on field " + e.Field, LogLevel.Log);
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("unit", e.Unit, "field", e.Field)));
            }
        }
        

        /// <summary>
        /// Die Einheiten die an der Triggerung teilhaben dürfen.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }
        private IUnitFilter _unitFilter;

        /// <summary>
        /// Die Hexes die dieses Event betrifft.
        /// </summary>
        public IEnumerable<Hex> ValidHexes
        {
            // The set is created with the event and again if missing, so the getter never returns null.
            get { return _validHexes ?? (_validHexes = new HashSet<Hex>()); }
            set
            {
                // The setter copies the value, which removes duplicates; later changes to the
                // caller's collection do not affect it.
                _validHexes = new HashSet<Hex>(value);
                _validHexes.TrimExcess();
            }
        }
        private HashSet<Hex> _validHexes = new HashSet<Hex>();
        private Map _map;

        /// <summary>
        /// Textliche Darstellung.
        /// </summary>
        public override string ToString()
        {
            // _validHexes exists from construction, so an event without hexes is described too.
            return string.Format("Unit matching {0} entered one of {1}", _unitFilter, _validHexes.Aggregate(string.Empty, (soFar, each) => string.Format("{0}{1}", soFar, each)));
        }

        /// <summary>
        /// Abstand des Ziels.
        /// </summary>
        public int Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }
        private int _distance;
    }

    /// <summary>
    /// Serialisierung der Triggerung.
    /// </summary>
    class NamedEventEventLoader : ILoader<TriggerEvent>
    {
        /// <summary>
        /// Lädt ein Subevent.
        /// </summary>
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Returning null lets other loaders try this node.
            if (triggerNode.GetAttribute("type", "") != "NamedEvent")
            {
                return null;
            }
            return new NamedEventTriggerEvent
                       {
                           Event = triggerNode.GetAttribute("event", (string) null)
                       };
        }

        /// <summary>
        /// Speichert ein Subevent.
        /// </summary>
        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            if (triggerEvent is NamedEventTriggerEvent)
            {
                var ev = (NamedEventTriggerEvent) triggerEvent;

                triggerNode.SetAttribute("type", "NamedEvent");
                // An empty event name is not written, so it loads back as null.
                if (!string.IsNullOrEmpty(ev.Event))
                {
                    triggerNode.SetAttribute("event", ev.Event);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Erstellt ein Subevent.
        /// </summary>
        public TriggerEvent CreateNew()
        {
            return new NamedEventTriggerEvent();
        }

        /// <summary>
        /// Name des Events.
        /// </summary>
        public string Name
        {
            get { return "Named Event"; }
        }
    }

    /// <summary>
    /// Ereignis das feuert sobald eines der Subevents feuert.
    /// </summary>
    public class OneTriggeredEvent : CompositeTriggerEvent
    {
        /// <summary>
        /// Ein Subevent hat gefeuert.
        /// </summary>
        protected override void OnSubEventTriggered(TriggerEvent e, IEventContext c)
        {
            base.OnSubEventTriggered(e, c);
            OnTriggered(new ItemEventArgs<IEventContext>(c));
        }
    }

    /// <summary>
    /// Ereignis das feuert wenn das Subevent eine bestimmte Anzahl mal gefeuert hat.
    /// </summary>
    public class CountEventTriggerEvent : CompositeTriggerEvent
    {
        /// <summary>
        /// Anzahl nach der das Ereignis feuert.
        /// </summary>
        public int TargetCount
        {
            get { return _targetCount; }
            set { _targetCount = value; }
        }
        private int _targetCount = 1;

        /// <summary>
        /// Bisherige Anzahl.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        private int _count;

        /// <summary>
        /// Das Subevent hat gefeuert.
        /// </summary>
        protected override void OnSubEventTriggered(TriggerEvent e, IEventContext c)
        {
            base.OnSubEventTriggered(e, c);
            _count++;
            // Equality means the event fires exactly once, when the count reaches the target; it
            // never fires again while the count keeps rising.
            if (_count == _targetCount)
            {
                OnTriggered(new ItemEventArgs<IEventContext>(c));
            }
        }

        /// <summary>
        /// Setzt das einzige Subevent, vorhandene werden entfernt.
        /// </summary>
        public override void AddSubEvent(TriggerEvent @event)
        {
            // This event keeps at most one sub-event; adding one replaces all existing ones.
            while (SubEvents.Any())
            {
                RemoveSubEvent(SubEvents.First());
            }
            base.AddSubEvent(@event);
        }
    }
}
