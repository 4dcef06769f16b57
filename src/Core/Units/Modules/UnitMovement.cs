/*
 * Prices and validates hexes for one unit's navigation flood. Entry costs take the cheapest
 * enterable movecost id of a hex and add a ground-to-ground transit cost off streets. Steps beyond
 * the point budget are rejected, and a penalty is added for visible adjacent enemies.
 * IsValidEndPoint separately decides where a path may stop, taking account of occupation, street
 * rules and containers that can load the unit. The constructor reads points and the cost provider
 * from the unit's MovementModule, so that module must already be attached.
 */
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core.Layers;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class UnitMovement : INavNodeCostProvider
    {
        private readonly NavLayer _navLayer;
        private readonly HexFieldMap _groundMap;
        private readonly VisibilityLayer _visLayer;
        private readonly StreetLayer _streetLayer;
        private readonly IMoveCostProvider _moveCostProvider;
        private readonly UnitLayer _unitLayer;
        private readonly Unit _unit;

        private int _points;

        private readonly MapObjectLayer _mapObjectLayer;

        public int MovePoints
        {
            get { return _points; }
            set { _points = value; }
        }

        public UnitMovement(Unit unit, NavLayer navLayer, HexFieldMap groundMap, VisibilityLayer visLayer, StreetLayer streetLayer, UnitLayer unitLayer, MapObjectLayer mapObjectLayer)
        {
            var movementModule = unit.Modules.FindFirst<MovementModule>();
            _points = movementModule.MovementPoints;
            _moveCostProvider = movementModule.MoveCostProvider;
            
            _navLayer = navLayer;
            _groundMap = groundMap;
            _visLayer = visLayer;
            _streetLayer = streetLayer;
            _unitLayer = unitLayer;
            _mapObjectLayer = mapObjectLayer;
            _unit = unit;
        }

        /// <summary>
        /// Applies an extra step rule only to a unit named "hoovercraft"; all others pass. After
        /// two street hexes it may not step onto water unless that water has a street. After open
        /// water followed by a street hex, its next step must be open water again.
        /// </summary>
        public bool Validate(Hex lastHex, Hex currentHex, Hex nextHex)
        {
            if (_unit.Name == "hoovercraft")
            {
                if (IsStreet(lastHex) && IsStreet(currentHex))
                {
                    return (!IsWater(nextHex)) || IsStreet(nextHex);
                }
                if (IsWater(lastHex) && (!IsStreet(lastHex)) && IsStreet(currentHex))
                {
                    return IsWater(nextHex) && (!IsStreet(nextHex));
                }
            }
            return true;
        }

        public ValidHexResult IsValidEndPoint(NavLayer.NavNode navNode, NavLayer.FieldOccupationFlags filter)
        {
            var occupation = navNode.GetOccupation(_unit);
            // The test is true when occupation has any bit outside filter. With filter
            // CONTAINER_UNIT|HIDDEN_UNIT, HIDDEN_UNIT alone passes, while any other flag returns
            // Occupied.
            if ((occupation | filter) != filter)
                return new ValidHexResult(false, InvalidHexReason.Occupied);

            var hex = navNode.Field;
            // The same named unit may not end on a street hex entered straight from open water.
            if (_unit.Name == "hoovercraft" && navNode.Previous != null)
            {
                var previous = navNode.Previous.Field;
                if (IsStreet(hex) && IsWater(previous) && !IsStreet(previous))
                {
                    return new ValidHexResult(false, InvalidHexReason.MayNotEnter);
                }
            }

            var mapObjectMovecostId = _mapObjectLayer.GetMovecostId(hex);
            // A value of -1 from the map object layer means the hex has no object cost, so the
            // ground's id is used instead.
            var moveCost = mapObjectMovecostId == -1
                ? _groundMap.GetGroundDefinitionOfField(hex).MovecostID
                : mapObjectMovecostId;

            var unit = _unitLayer[hex];
            var container = unit == null ? null : unit.Modules.FindFirst<ContainerModule>();
            var loadResult = container == null ? null : container.CanLoad(_unit);

            var streetType = _streetLayer[hex];
            var streetCost = streetType <= 0 ? -1 : _streetLayer.StreetDefintions.GetEntry(streetType).MovecostID;
            // Enterable base terrain still fails if the hex's street cannot be entered or a
            // container on the hex refuses the unit. Otherwise an enterable street alone is
            // enough, subject to the same load check. Failing both, a container that can load the
            // unit makes the hex valid.
            if (_moveCostProvider.MayEnter(moveCost) )
            {
                if (streetCost >= 0 && !_moveCostProvider.MayEnter(streetCost))
                {
                    return new ValidHexResult(false, InvalidHexReason.MayNotEnter);
                }
                if (loadResult != null && !loadResult.Possible)
                {
                    return new ValidHexResult(false, loadResult);
                }
                return new ValidHexResult(true);
            }
            
            if (streetCost >= 0 && _moveCostProvider.MayEnter(streetCost))
            {
                if (loadResult != null && !loadResult.Possible)
                {
                    return new ValidHexResult(false, loadResult);
                }
                return new ValidHexResult(true);
            }

            if (loadResult != null)
            {
                if (loadResult.Possible)
                {
                    return new ValidHexResult(true);
                }
                else
                {
                    return new ValidHexResult(false, loadResult);
                }
            }

            return new ValidHexResult(false, InvalidHexReason.MayNotEnter);
        }

        public bool IsStreet(Hex pos)
        {
            var streetType = _streetLayer[pos];
            return streetType > 0;
        }

        public bool IsWater(Hex pos)
        {
            var groundType = _groundMap[pos];
            // The ground type range is inclusive at both ends.
            return groundType >= 5 && groundType <= 25;
        }

        public bool IsLegalHex(Hex pos)
        {
            // A null visibility layer treats every hex as visible.
            if (_visLayer != null && !_visLayer.IsVisible(pos))
                return false;

            var occupation = _navLayer.GetOccupation(_unit, pos);
            if ((occupation & NavLayer.FieldOccupationFlags.BLOCKED) == NavLayer.FieldOccupationFlags.BLOCKED)
                return false;

            return GetMovecostIds(pos).Where(id => _moveCostProvider.MayEnter(id)).Any();
        }

        /// <summary>
        /// Returns -1 for an impassable step; otherwise returns the cost of entering nextHex from
        /// fromHex after combinedCost has already been spent.
        /// </summary>
        public int GetNodeEntryCost(Hex nextHex, int combinedCost, Hex fromHex)
        {
            if (_visLayer != null && !_visLayer.IsVisible(nextHex))
                return -1;

            var occupation = _navLayer.GetOccupation(_unit, nextHex);
            if ((occupation & NavLayer.FieldOccupationFlags.BLOCKED) == NavLayer.FieldOccupationFlags.BLOCKED)
                return -1;

            var lowestCost = -1;
            var lowestCostMovecostId = -1;
            foreach (var movecostId in GetMovecostIds(nextHex))
            {
                if (_moveCostProvider.MayEnter(movecostId))
                {
                    var cost = _moveCostProvider.GetCost(movecostId);
                    if (lowestCost == -1 || cost < lowestCost)
                    {
                        lowestCost = cost;
                        lowestCostMovecostId = movecostId;
                    }
                }
            }
            if (lowestCostMovecostId < 0)
                return -1;

            // Transit cost is added unless both hexes have a street. A negative transit cost
            // blocks the step.
            if (_streetLayer[fromHex] <= 0 || _streetLayer[nextHex] <= 0)
            {
                var transitCost = _moveCostProvider.GetTransitCost(_groundMap[fromHex], _groundMap[nextHex]);
                if (transitCost < 0)
                    return -1;

                lowestCost += transitCost;
            }
            // With 6 points, combinedCost 4 and an entry cost of 3, the total of 7 exceeds 6 and
            // the step is rejected.
            if (combinedCost + lowestCost > _points)
                return -1;

            // The penalty is added after the budget check, so the returned cost can exceed the
            // remaining points. For example, 2 visible enemies, blockCostPercentage 0.25 and 8
            // points add 4.
            float blockPercentage = _unit.Properties.Get("blockCostPercentage");
            if (blockPercentage > 0)
            {
                var count = 0;
                foreach (var unit in _unitLayer.GetAdjacentData(nextHex))
                {
                    if (unit != null && !unit.IsMyTeam(_unit.Team) && !unit.IsHiddenFor(_unit.Team))
                        count++;
                }
                lowestCost += (int)(count * blockPercentage * _points);
            }

            return lowestCost;
        }

        /// <summary>
        /// A map object id above zero replaces all others. Otherwise the street's id, when the hex
        /// has a street, and the ground's id are both offered, and callers keep the cheapest
        /// enterable one.
        /// </summary>
        private IEnumerable<int> GetMovecostIds(Hex nextHex)
        {
            var movecostID = _mapObjectLayer.GetMovecostId(nextHex);
            if (movecostID > 0)
            {
                yield return movecostID;
            }
            else
            {
                var streetId = _streetLayer[nextHex];
                if (streetId > 0)
                {
                    yield return _streetLayer.StreetDefintions.GetEntry(streetId).MovecostID;
                }
                yield return _groundMap.GetGroundDefinitionOfField(nextHex).MovecostID;
            }
        }

    }
}
