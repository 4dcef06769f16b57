/*
 * Lets a unit lay mines. It holds the mine type, the mine template looked up from the unit manager
 * and a set of local deploy hexes, and it handles LayMineOrder through a callback registered in
 * Init. Laying a mine needs the minelayer tag on the unit, a Joker action and at least one unit of
 * the mines resource. On success it spawns a mine for the layer's team, raises
 * ExecutedLayMineOrder and then hides the mine. CanLayMine and CanLayMineAt let callers test the
 * unit and a target hex without changing any state.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class MineLayerModule : Module
    {
        public event EventHandler<UnitEventArgs.UnitEventArgs> ExecutedLayMineOrder;
        private HashSet<Hex> _unloadHexes;
        private ActionModule _actionModule;
        private UnitManager _manager;
        private string _mineType;
        private UnitTemplate _template;

        /// <summary>
        /// Read from the owning unit's tags on every call rather than cached.
        /// </summary>
        public bool Active { get { return Container.Unit.Tags.Has("minelayer"); } }

        public IEnumerable<Hex> DeployHexes
        {
            get
            {
                // Hexes are stored relative to the unit and converted to map coordinates on each
                // enumeration, so they follow the unit's current placement.
                foreach (var unloadHex in _unloadHexes)
                {
                    var globalHex = Container.Unit.Placement.LocalToGlobalHex(unloadHex);
                    yield return globalHex;
                }
            }
        }

        public MineLayerModule(UnitManager manager, string mineType)
        {
            _unloadHexes = new HashSet<Hex>();
            _manager = manager;
            _mineType = mineType;
            // The template is fetched once here, so the mine type must already be a known unit
            // template when the module is built.
            _template = _manager.UnitTemplates.GetEntry(mineType);
        }

        public void AddUnloadHex(Hex localHex)
        {
            _unloadHexes.Add(localHex);
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            Container.RegisterCallback<LayMineOrder>(ExecuteLayMineOrder);
            // Lay-mine orders sent to the container are routed to ExecuteLayMineOrder; the action
            // module is taken from the same container.
            _actionModule = moduleContainer.FindFirst<ActionModule>();
        }

        public bool CanLayMineAt(Map map, Hex position)
        {
            // A map object on the hex is checked first; a move-cost id of 0 or less means no
            // object applies.
            var mapObjectMoveCostId = map.MapObjectLayer.GetMovecostId(position);

            if (mapObjectMoveCostId > 0 && !_template.MoveCostProvider.MayEnter(mapObjectMoveCostId))
                return false;

            // If a street lies on the hex, the street's move cost alone decides and the ground is
            // ignored; only hexes without a street fall through to the ground's move cost.
            var streetTemplateMoveCostId = map.Streets[position];
            if (streetTemplateMoveCostId > 0)
                return _template.MoveCostProvider.MayEnter(map.Streets.StreetDefintions.GetEntry(streetTemplateMoveCostId).MovecostID);

            return _template.MoveCostProvider.MayEnter(map.Grounds.GetGroundDefinitionOfField(position).MovecostID);
        }

        public bool CanLayMine()
        {
            if (!Active)
                return false;

            if (!_actionModule.HasAction(ActionType.Joker))
                return false; 

            ResourceCollection resources = Container.Unit.Resources;
            if (resources == null || !resources.Has("mines", 1))
                return false;

            return true;
        }

        private bool ExecuteLayMineOrder(LayMineOrder order)
        {
            Logger.Log("Please Lay Mine at " + order.TargetField, LogLevel.Log);
            if (!Active)
                return false;
            
            // A null result means no Joker action was available.
            Action action = _actionModule.UseAction(ActionType.Joker);
            if (action == null)
                return false;

            ResourceCollection resources = Container.Unit.Resources;
            if (resources == null || !resources.Has("mines", 1))
                return false;

            // The order succeeds only if exactly one mine was taken from the stock; any other
            // applied change returns false.
            int appliedChange = resources.ChangeAmount("mines", -1);
            if (appliedChange != -1)
                return false;

            Logger.Log("Lay Mine at " + order.TargetField, LogLevel.Log);
            var newMineId = _manager.GetFreeUnitId();
            // The mine gets the next free unit id, the layer's team and a northward facing.
            var mineUnit = _manager.Spawn(newMineId, _mineType, Container.Unit.Team, order.TargetField, SegmentDirection.North);
            if (ExecutedLayMineOrder != null)
            {
                // Handlers receive the new mine before it is hidden.
                ExecutedLayMineOrder(this, new UnitEventArgs.UnitEventArgs(mineUnit));
            }
            mineUnit.Hide();

            return true;
        }
    }
}
