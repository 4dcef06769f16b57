/*
 * A map object placed on a hex map. It keeps template-defined hex offsets for the cells it blocks
 * and the cells it listens on, and turns them into map hexes from its Position and Direction. It
 * registers itself as a blocker with the navigation layer and subscribes to the trigger layer's
 * per-hex events. When a unit enters or leaves a listened hex and its tags pass the
 * include/exclude filter, the template's actions run first, then the instance's own. AddToMap or
 * MoveTo must run before the object affects the map, and RemoveFromMap undoes both registrations.
 * A positive LifeTime counts down on each TurnStarted call and asks the manager to drop the object
 * when it reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Actions;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.MapObjects
{
    public class MapObject : NavLayer.IBlocker, IAuraSource, IRegistryEntry
    {
        private Unit guideUnit;
        private MapObjectManager mapObjectManager;

        private MapObjectTemplate template;

        private MapObjectLayer layer;
        private NavLayer _navLayer;
        private TriggerLayer _triggerLayer;

        /// <summary>
        /// Both sets hold local-space offsets relative to the object's origin, not map hexes; they
        /// stay null until the first hex is added.
        /// </summary>
        private HashSet<Hex> _blockedHexes;
        private HashSet<Hex> _listenerHexes;

        private TagCollection _includeTags;
        private TagCollection _excludeTags;

        public Unit GuideUnit
        {
            get { return guideUnit; }
        }

        public ActionCollection EnterActions { get; set; }
        public ActionCollection LeaveActions { get; set; }

        public int LifeTime { get; set; }

        /// <summary>
        /// Joins two action lists and treats null as empty. When both are null it returns an empty
        /// sequence, never null, so callers can enumerate without checks.
        /// </summary>
        private IEnumerable<Action> Combine(IEnumerable<Action> first, IEnumerable<Action> second)
        {
            if (first == null && second == null)
                return Enumerable.Empty<Action>();   
         
            if (first == null)
                return second;

            if (second == null)
                return first;

            return first.Concat(second);
        }

        public IEnumerable<Action> CombinedEnterActions
        {
            // Instance actions come before template actions in this sequence, whereas the event
            // handlers run the template's actions first.
            get { return Combine(EnterActions, Template.EnterActions); }
        }

        public IEnumerable<Action> CombinedLeaveActions
        {
            get { return Combine(LeaveActions, Template.LeaveActions); }
        }
        /// <summary>
        /// Name and LifeTime start from the template but can change per instance. Hexes are added
        /// one by one into this object's own sets, so later AddBlockedHex or AddListenerHex calls
        /// leave the template's collections alone.
        /// </summary>
        public MapObject(MapObjectManager mapObjectManager, MapObjectTemplate template)
        {
            this.mapObjectManager = mapObjectManager;
            this.template = template;
            Name = template.Name;
            LifeTime = template.LifeTime;

            _includeTags = template.IncludeTags;
            _excludeTags = template.ExcludeTags;

            foreach (Hex hex in template.BlockedHexes)
                AddBlockedHex(hex);
            
            foreach (Hex hex in template.ListenerHexes)
                AddListenerHex(hex);
        }

        public MapObject(MapObjectManager mapObjectManager, MapObjectTemplate template, Unit guide)
            : this(mapObjectManager, template)
        {
            // The guide unit is only set by this constructor and stays null otherwise.
            guideUnit = guide;
        }

        /// <summary>
        /// represents the id of the mapobject in the MapObjectLayer
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public Hex Position
        {
            get;
            set;
        }

        public SegmentDirection Direction
        {
            get;
            set;
        }

        public IEnumerable<Hex> BlockedHexes
        {
            get
            {
                if (_blockedHexes != null)
                {
                    // Each stored offset is rotated by Direction, cast to a rotation step count,
                    // and then added to Position. The results are recomputed on every enumeration,
                    // so they always follow the current Position and Direction.
                    NonOrthoCoordinates currentPosition = new NonOrthoCoordinates(Position);
                    Hex curHex = new Hex();
                    NonOrthoCoordinates syncHex = new NonOrthoCoordinates();
                    foreach (Hex blockedHex in _blockedHexes)
                    {
                        syncHex = new NonOrthoCoordinates(blockedHex);
                        syncHex = NonOrthoCoordinates.Rotate(syncHex, (int)Direction);
                        curHex = new Hex(currentPosition + syncHex);
                        yield return curHex;
                    }
                }
            }
        }

        public IEnumerable<Hex> ListenerHexes
        {
            get
            {
                if (_listenerHexes != null)
                {
                    NonOrthoCoordinates currentPosition = new NonOrthoCoordinates(Position);
                    Hex curHex = new Hex();
                    NonOrthoCoordinates syncHex = new NonOrthoCoordinates();
                    foreach (Hex blockedHex in _listenerHexes)
                    {
                        syncHex = new NonOrthoCoordinates(blockedHex);
                        syncHex = NonOrthoCoordinates.Rotate(syncHex, (int)Direction);
                        curHex = new Hex(currentPosition + syncHex);
                        yield return curHex;
                    }
                }
                
            } 
        }

        public MapObjectTemplate Template
        {
            get
            {
                return template;
            }
        }

        /// <summary>
        /// Reports the field as blocked for every unit and every hex it is asked about.
        /// </summary>
        public void GetOccupationFlags(Unit unit, Hex field, ref NavLayer.FieldOccupationFlags occupation)
        {
            occupation |= NavLayer.FieldOccupationFlags.BLOCKED;
        }

        public void AddBlockedHex(Hex localSpaceHex)
        {
            if (_blockedHexes == null)
                _blockedHexes = new HashSet<Hex>();
            // Duplicates collapse in the HashSet. A hex added after placement is only registered
            // on the next AddToMap or MoveTo.
            _blockedHexes.Add(localSpaceHex);
            
        }

        public void AddListenerHex(Hex localSpaceHex)
        {
            if (_listenerHexes == null)
                _listenerHexes = new HashSet<Hex>();
            _listenerHexes.Add(localSpaceHex);
        }

        public void AddToMap(Map map, Hex field, SegmentDirection dir)
        {
            
            // Clears any earlier placement first, while the old layers are still stored, before
            // this map's layers replace them.
            RemoveFromMap();
            layer = map.MapObjectLayer;
            _navLayer = map.Navigation;
            _triggerLayer = map.Trigger;
            // Position and Direction only change when the map has an object layer. Listener and
            // blocker registration runs either way, using whatever Position is current.
            if (layer != null)
            {
                Position = field;
                Direction = dir;
                
                layer.Add(this, field);

            }
            AddListener();
            AddBlocker();

        }

        public void MoveTo(Hex field, SegmentDirection dir)
        {
            // Blocker and listener hexes are derived from Position and Direction, so they must be
            // unregistered before those change. Otherwise the old hexes would stay registered and
            // the new ones would be added on top.
            RemoveBlocker();
            RemoveListener();
            layer.Remove(this, Position);
            Position = field;
            Direction = dir;
            layer.Add(this, field);
            AddListener();
            AddBlocker();


        }

        void MapObject_UnitEntered(object sender, UnitFieldEventArgs e)
        {
            // Units whose tags fail the include/exclude test are ignored. Each action list gets
            // its own context naming this object and the unit.
            if (e.Unit.Tags.AreMatching(_includeTags, _excludeTags))
            {
                if (Template.EnterActions != null)
                    Template.EnterActions.ExecuteAll(new MapObjectActionContext(this, e.Unit));

                if (EnterActions != null)
                    EnterActions.ExecuteAll(new MapObjectActionContext(this, e.Unit));
 
            }
        }

        void MapObject_UnitLeft(object sender, UnitFieldEventArgs e)
        {
            if (e.Unit.Tags.AreMatching(_includeTags, _excludeTags))
            {
                if (Template.LeaveActions != null)
                    Template.LeaveActions.ExecuteAll(new MapObjectActionContext(this, e.Unit));

                if (LeaveActions != null)
                    LeaveActions.ExecuteAll(new MapObjectActionContext(this, e.Unit));
            }
        }

        private void AddListener()
        {
            if (_triggerLayer != null)
            {
                foreach (Hex listenerHex in ListenerHexes)
                {
                    // Listener hexes that have no entry in the trigger layer are skipped without
                    // error.
                    if (_triggerLayer.Keys.Contains(listenerHex))
                    {
                        _triggerLayer[listenerHex].UnitEntered += new EventHandler<UnitFieldEventArgs>(MapObject_UnitEntered);
                        _triggerLayer[listenerHex].UnitLeft += new EventHandler<UnitFieldEventArgs>(MapObject_UnitLeft);
                    }
                }
            }
        }

        private void RemoveListener()
        {
            if (_triggerLayer != null)
            {
                foreach (Hex listenerHex in ListenerHexes)
                {
                    if (_triggerLayer.Keys.Contains(listenerHex))
                    {
                        // Removal builds fresh delegates. C# delegate equality by target and
                        // method lets -= match the handlers added in AddListener.
                        _triggerLayer[listenerHex].UnitEntered -= new EventHandler<UnitFieldEventArgs>(MapObject_UnitEntered);
                        _triggerLayer[listenerHex].UnitLeft -= new EventHandler<UnitFieldEventArgs>(MapObject_UnitLeft);
                    }

                }
            }
        }

        public void RemoveFromMap()
        {
            // The layer entry is removed only when the layer still holds something at Position.
            // The nav and trigger layer references are kept, so the removals below still reach
            // them.
            if (layer != null && layer[Position] != null)
            {
                
                    layer.Remove(this, Position);
                    layer = null;
                
                
            }
            


            RemoveBlocker();
            RemoveListener();

        }

        private void AddBlocker()
        {
            if (_navLayer != null)
            {
                foreach (Hex hex in BlockedHexes)
                {
                    _navLayer.RegisterBlocker(hex, this);
                }
            }
        }

        private void RemoveBlocker()
        {
            if (_navLayer != null)
            {
                foreach (Hex hex in BlockedHexes)
                {
                    _navLayer.DeregisterBlocker(hex, this);
                }
            }
        }

        internal void Remove()
        {
            // Removal is handed to the manager; this method does not unregister the object from
            // any layer itself.
            mapObjectManager.MapObjectDied(this);
        }

        internal virtual void Serialize(IGraphSerializer objectNode)
        {
            // Only non-null instance action lists and a positive LifeTime are written; the
            // template's actions are not stored here.
            if (EnterActions != null)
                ActionFactory.Save(EnterActions, objectNode.CreateChildNode("onenter"));
            if (LeaveActions != null)
                ActionFactory.Save(LeaveActions, objectNode.CreateChildNode("onleave"));

            if (LifeTime > 0)
                objectNode.SetAttribute("lifetime", LifeTime);
        }

        internal virtual void Deserialize(IGraphSerializer objectNode)
        {
            IGraphSerializer enterNode = objectNode.GetChildNode("onenter");
            if (enterNode != null)
                EnterActions = ActionFactory.FromXml(enterNode.GetChildNodes("action"), true);
            IGraphSerializer leaveNode = objectNode.GetChildNode("onleave");
            if (leaveNode != null)
                LeaveActions = ActionFactory.FromXml(leaveNode.GetChildNodes("action"), true);
            // A missing lifetime attribute reads as -1, which TurnStarted treats as never
            // expiring.
            LifeTime = objectNode.GetAttribute<int>("lifetime", -1);
        }


        public string UniqueID
        {
            // For example, Id 7 gives "mapobject|7".
            get { return "mapobject|" + Id.ToString(); }
        }

        internal virtual void TurnStarted(Game.Player player)
        {
            // Only positive lifetimes count down. For example, 2 becomes 1 on the first call and 0
            // on the second, which calls Remove. Zero or negative values never change.
            if (LifeTime > 0)
            {
                LifeTime--;
                if (LifeTime == 0)
                    Remove();
            }
        }
    }
   
}
