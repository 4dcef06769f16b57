/*
 * Holds a trigger event that fires when a unit leaves a field, plus loaders that read and write
 * HasUnit and FieldDiscovered trigger nodes. UnitLeftTriggerEvent subscribes to the map's global
 * UnitLeft event in RegisterWithGame. It checks each event against an optional unit filter and an
 * optional hex set, then calls OnTriggered with a context naming the unit and the field. Each
 * loader's Load returns null unless the node's "type" attribute matches its own name exactly, and
 * its Save returns false for any other event type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitLeftTriggerEvent : TriggerEvent
    {
        #region Fields

        /// <summary>
        /// A null filter matches every unit.
        /// </summary>
        private IUnitFilter _unitFilter;
        private HashSet<Hex> _validHexes = new HashSet<Hex>();
        /// <summary>
        /// Set by RegisterWithGame and cleared on unregister, so a second UnregisterFromGame does
        /// nothing.
        /// </summary>
        private Map _map;
        /// <summary>
        /// 0 or less means exact hex membership. A positive value accepts any field within that
        /// distance of some valid hex.
        /// </summary>
        private int _distance;

        #endregion Fields

        #region Constructors

        public UnitLeftTriggerEvent()
        {
            Distance = 0;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Registering twice adds the handler twice, so each UnitLeft event would then be handled
        /// twice.
        /// </summary>
        public override void RegisterWithGame(GameInstance game)
        {
            _map = game.Map;
            _map.Trigger.Global.UnitLeft += OnUnitLeft;
        }

        public override void UnregisterFromGame()
        {
            if (_map == null)
            {
                return;
            }
            _map.Trigger.Global.UnitLeft -= OnUnitLeft;
            _map = null;
        }

        private void OnUnitLeft(object sender, UnitFieldEventArgs e)
        {
            // True when there is no filter or the filter matches.
            bool matchesUnit = (_unitFilter != null && _unitFilter.Match(e.Unit)) || _unitFilter == null;
            bool matchesHex = true;
            // An empty hex set matches any field; _validHexes exists from construction.
            if (_validHexes.Count > 0)
            {
                // Example: with Distance 2 and one valid hex, a field 2 away matches and a field 3
                // away does not.
                if (Distance > 0)
                {
                    matchesHex = false;
                    // distance check
                    foreach (Hex hex in _validHexes)
                    {
                        if (hex.Distance(e.Field) <= Distance)
                        {
                            matchesHex = true;
                        }
                    }
                }
                else
                {
                    matchesHex = _validHexes.Contains(e.Field);
                }
            }

            if (matchesUnit && matchesHex)
            {
                // Handlers find the unit under "unit" and the field it left under "field".
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("unit", e.Unit, "field", e.Field)));
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Hides the property from property-grid editors.
        /// </summary>
        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public IEnumerable<Hex> ValidHexes
        {
            // The set is created with the trigger and again if missing, so the getter never returns null.
            get { return _validHexes ?? (_validHexes = new HashSet<Hex>()); }
            set
            {
                // The value is copied into a new set, so duplicates collapse and later changes to
                // the source are not seen. A null value throws.
                _validHexes = new HashSet<Hex>(value);
                _validHexes.TrimExcess();
            }
        }

        public override string ToString()
        {
            // The hexes are joined with no separator.
            return string.Format("Unit matching {0} left one of {1}", _unitFilter,
                _validHexes.Aggregate(string.Empty, (soFar,each)=>string.Format("{0}{1}", soFar, each)));
        }

        public int Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        #endregion Properties
    }

    internal class HasUnitEventLoader : ILoader<TriggerEvent>
    {
        #region Methods

        /// <summary>
        /// A missing "filter" child leaves UnitFilter as HasUnitTriggerEvent sets it.
        /// </summary>
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            if (triggerNode.GetAttribute("type", string.Empty) != "HasUnit")
            {
                 return null;
            }
            var trigger = new HasUnitTriggerEvent();
            var filterNode = triggerNode.GetChildNode("filter");
            if (filterNode != null)
            {
                IUnitFilter filter = FilterFactory.CreateUnitFilter(filterNode);
                trigger.UnitFilter = filter;
            }
            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            var unitEvent = triggerEvent as HasUnitTriggerEvent;
            if (unitEvent != null)
            {
                triggerNode.SetAttribute("type", "HasUnit");
                // A filter child is written even when UnitFilter is null.
                var filterNode = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filterNode, unitEvent.UnitFilter);
                return true;
            }
            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new HasUnitTriggerEvent();
        }

        #endregion Methods

        #region Properties

        public string Name
        {
            get { return "Has Unit"; }
        }

        #endregion Properties
    }

    internal class FieldDiscoveredEventLoader : ILoader<TriggerEvent>
    {
        #region Methods

        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            if (triggerNode.GetAttribute("type", string.Empty) != "FieldDiscovered")
            {
                return null;
            }
            var trigger = new FieldDiscoveredTriggerEvent();
            // A missing team attribute gives team 0.
            trigger.Team = triggerNode.GetAttribute("team", 0);

            // A missing "hexes" node yields an empty list, so the trigger gets no valid hexes.
            var hexChildNodes = triggerNode.GetChildNode("hexes");
            var hexes = new LinkedList<Hex>();
            if (hexChildNodes != null)
            {
                foreach (var hexNode in hexChildNodes.GetChildNodes("hex"))
                {
                    // Missing coordinates default to 0, so a bare hex node becomes Hex(0,0).
                    hexes.AddLast(new Hex(hexNode.GetAttribute("x", 0), hexNode.GetAttribute("y", 0)));
                }
            }
            trigger.ValidHexes = hexes;
            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            var fdEvent = triggerEvent as FieldDiscoveredTriggerEvent;
            if (fdEvent != null)
            {
                triggerNode.SetAttribute("type", "FieldDiscovered");
                triggerNode.SetAttribute("team", fdEvent.Team);

                // The "hexes" node is written even when it is empty, which Load reads back as an
                // empty list.
                var hexNodes = triggerNode.CreateChildNode("hexes");
                foreach (var hex in fdEvent.ValidHexes)
                {
                    var hexNode = hexNodes.CreateChildNode("hex");
                    hexNode.SetAttribute("x", hex.X);
                    hexNode.SetAttribute("y", hex.Y);
                }

                return true;
            }
            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new FieldDiscoveredTriggerEvent();
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The display name for this loader.
        /// </summary>
        public string Name
        {
            get { return "Field Discovered"; }
        }

        #endregion Properties
    }
}
