/*
 * Moves one unit across the hex map in response to move orders and answers path queries for it.
 * Init finds the ActionModule, registers ExecuteMoveOrder as the MoveOrder callback and builds a
 * UnitMovement cost provider bound to the unit's team visibility layer. Each path query floods the
 * shared map navigation layer from a start hex and then reads node predecessors, so every query
 * overwrites the flood state left by the one before. A move checks the requested path against a
 * fresh FindPath, trims it at hidden units, spends a Move action, relocates the unit and raises
 * MoveUnit. The order stays pending until a MoveUnitEventArgs visualisation arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;

using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class MovementModule : Module, IMapListener, ITeamListener, IGameProcessorListener
    {
        public event EventHandler<MoveUnitEventArgs> MoveUnit;

        /// <summary>
        /// Read from the unit's "movementPoints" property on every access; the value is 0 when the
        /// container has no unit yet or the property is absent.
        /// </summary>
        public int MovementPoints
        {
            get
            {
                if (Container.Unit == null)
                    return 0;
                if (!Container.Unit.Properties.Has("movementPoints"))
                    return 0;
                return (int) Container.Unit.Properties.Get("movementPoints");
            }
        }

        public IMoveCostProvider MoveCostProvider
        {
            get { return _movementCost; }
        }

        /// <summary>
        /// UnitMovement stores its points when it is constructed, so this getter copies the current
        /// MovementPoints into it before returning it. Every flood made through this provider
        /// therefore sees the current budget.
        /// </summary>
        public INavNodeCostProvider NavCostProvider
        {
            get
            {
                _unitMovement.MovePoints = MovementPoints;
                return _unitMovement;
            }
        }

        private readonly IMoveCostProvider _movementCost;
        private UnitMovement _unitMovement;

        private ActionModule _actionModule;
        private MoveOrder _pendingOrder;
        private readonly Map _map;

        public MovementModule(IMoveCostProvider movementCost, Map map)
        {
            _movementCost = movementCost;
            _map = map;
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);

            // CanMove and MoveOnPath use this module directly, so an ActionModule must already be
            // in the container.
            _actionModule = moduleContainer.FindFirst<ActionModule>();
            Container.RegisterCallback<MoveOrder>(ExecuteMoveOrder);

            // Runs after base.Init because it reads Container.Unit. The UnitMovement constructor
            // also looks this module up among the unit's modules to read its points and cost
            // provider.
            CreateUnitMovement();
        }

        /// <summary>
        /// The visibility layer is per team, which is why ChangeTeam calls this again.
        /// </summary>
        private void CreateUnitMovement()
        {
            var unit = Container.Unit;
            var visLayer = _map.Visibility.GetLayer(unit.Team);
            _unitMovement = new UnitMovement(unit, _map.Navigation, _map.Grounds, visLayer, _map.Streets, _map.Units, _map.MapObjectLayer);
        }

        public bool CanMove()
        {
            return MovementPoints > 0 && _actionModule.HasAction(ActionType.Move);
        }

        /// <summary>
        /// A failed move clears the pending flag at once. After a successful move the order stays
        /// pending until OnOrderVisualized sees the move event.
        /// </summary>
        private bool ExecuteMoveOrder(MoveOrder order)
        {
            _pendingOrder = order;
            _pendingOrder.Pending = true;

            var result = MoveOnPath(order.MovePath);

            if (!result)
            {
                _pendingOrder.Pending = false;
                _pendingOrder = null;
            }
            return result;
        }

        public void AnimateMoveOnPath(Hex startPosition, IEnumerable<Hex> pathHexes)
        {
            Container.Unit.QueueUnitEffect("move", Container.Unit);

            // The event path puts the start hex first: start S with hexes [A,B] gives S, A, B.
            if (MoveUnit != null)
                MoveUnit(this, new MoveUnitEventArgs(Container.Unit, new[] {startPosition}.Concat(pathHexes)));
        }

        /// <summary>
        /// The checks run before any action is spent: move ability, path validation, then pruning.
        /// The Move action is used only when at least one hex is left after pruning.
        /// </summary>
        private bool MoveOnPath(IEnumerable<Hex> pathHexes)
        {
            if (!CanMove())
                return false;

            if (!ValidatePath(pathHexes))
            {
                Logger.Log("invalid path found", LogLevel.Log);
                return false;
            }

            var hexes = PrunePath(pathHexes).ToList();
            if (hexes.Count == 0)
                return false;

            var action = _actionModule.UseAction(ActionType.Move);
            if (action != null)
            {
                var startPosition = Container.Unit.Placement.Position;

                SegmentDirection dir;
                // Facing comes from the last step. For [A,B,C] it is the direction from B to C;
                // for a single hex [A] it is the direction from the start position to A.
                if (hexes.Count >= 2)
                    dir = hexes[hexes.Count - 2].GetDirection(hexes[hexes.Count - 1]);
                else dir = startPosition.GetDirection(hexes[hexes.Count - 1]);

                Container.Unit.MoveTo(hexes[hexes.Count - 1], dir);

                AnimateMoveOnPath(startPosition, hexes);

                return true;
            }
            return false;
        }

        public enum PathPruning
        {
            None, StopBeforeMe, StopOnMe
        }

        /// <summary>
        /// Cuts the path at the first hex that shows HIDDEN_UNIT for this unit and whose unit asks
        /// for pruning. For path [A,B,C] with such a unit on B, StopBeforeMe yields [A] and
        /// StopOnMe yields [A,B]. With None the path continues through B.
        /// </summary>
        private IEnumerable<Hex> PrunePath(IEnumerable<Hex> pathHexes)
        {
            foreach (var hex in pathHexes)
            {
                var occ = _map.Navigation[hex].GetOccupation(Container.Unit);
                if (occ == NavLayer.FieldOccupationFlags.HIDDEN_UNIT)
                {
                    var unit = _map.Units[hex];
                    var pathPruning = unit.GetPathPruning(Container.Unit);

                    if (pathPruning != PathPruning.None)
                    {
                        if (pathPruning == PathPruning.StopOnMe)
                        {
                            yield return hex;
                            yield break;
                        }

                        // otherwise to stop before me end right here
                        yield break;
                    }
                }

                yield return hex;
            }
        }

        /// <summary>
        /// A path is accepted only if it matches, hex by hex, the path FindPath computes now from
        /// the unit's current hex to the same target. An unreachable target makes FindPath return
        /// an empty list, which fails the count test. The path must be non-empty because Last is
        /// taken first.
        /// </summary>
        private bool ValidatePath(IEnumerable<Hex> pathHexes)
        {
            var pathAsList = pathHexes.ToList();

            var target = pathAsList.Last();
            var validatePath = FindPath(target).ToList();
            if (validatePath == null)
                return false;
            if (validatePath.Count != pathAsList.Count)
                return false;

            for (int i = 0; i < pathAsList.Count; i++)
            {
                if (validatePath[i] != pathAsList[i])
                    return false;
            }
            return true;
        }

        // this function is quite expensive and shouldn't be used every frame
        public bool FindClosestPlaceableField(Hex centerHex, int maxRange, NavLayer.FieldOccupationFlags filter, ref Hex result)
        {
            // find closest hex (in range) ordered by distance to center
            var navNode = _map.Navigation.Values
                .Where(node => node.Field.Distance(centerHex) < maxRange)
                .OrderBy(node => node.Field.Distance(centerHex))
                .FirstOrDefault(node => _unitMovement.IsValidEndPoint(node, filter).Possible);

            // Candidates lie strictly closer than maxRange (maxRange 3 allows distances 0 to 2)
            // and are tried nearest first. The filter lists the occupation flags tolerated at the
            // end point. result is left unchanged when no hex qualifies.
            if (navNode != null)
            {
                result = navNode.Field;
                return true;
            }
            return false;
        }

        public Hex FindClosestReachableField(Hex centerHex, bool ignoreVisibility)
        {
            var unit = Container.Unit;

            // A null visibility layer makes the new UnitMovement treat every hex as visible. The
            // flood starts from centerHex, not from the unit's position.
            VisibilityLayer visLayer = null;
            if (!ignoreVisibility)
                visLayer = _map.Visibility.GetLayer(unit.Team);

            _map.Navigation.Flood(centerHex, new UnitMovement(unit, _map.Navigation, _map.Grounds, visLayer, _map.Streets, _map.Units,
                _map.MapObjectLayer));

            // The nearest reachable hex to centerHex that holds no unit wins. The end-point check
            // still uses the module's own _unitMovement, and the default Hex is returned when
            // nothing is free.
            var result = SelectReachable(Container.Unit).OrderBy(node => node.Distance(centerHex)).FirstOrDefault(h => _map.Units[h] == null);

            return result;
        }

        public IEnumerable<Hex> FindReachableFields()
        {
            return FindReachableFields(Container.Unit.Placement.Position);
        }

        public IEnumerable<Hex> FindReachableFields(Hex startPosition)
        {
            // SelectReachable reads the flood made here, so it has to follow this Flood call.
            _map.Navigation.Flood(startPosition, NavCostProvider);
            return SelectReachable(Container.Unit);
        }

        /// <summary>
        /// A hex counts as reachable when its node has a predecessor from the latest flood, which
        /// leaves out the start hex. It must also pass IsValidEndPoint, which here tolerates
        /// container and hidden units.
        /// </summary>
        private IEnumerable<Hex> SelectReachable(Unit unit)
        {
            var filter = NavLayer.FieldOccupationFlags.CONTAINER_UNIT | NavLayer.FieldOccupationFlags.HIDDEN_UNIT;
            return _map.Navigation.Select(node => node.Previous != null && _unitMovement.IsValidEndPoint(node, filter).Possible);
        }


        private IEnumerable<Hex> SelectLegalContainers(Unit unit)
        {
            return _map.Navigation.Select(node => node.Previous != null &&
                                                  (node.GetOccupation(unit) & NavLayer.FieldOccupationFlags.CONTAINER_UNIT) ==
                                                  NavLayer.FieldOccupationFlags.CONTAINER_UNIT);
        }

        /// <summary>
        /// These overloads default the start to the unit's current hex and drop the reason when the
        /// caller does not ask for it.
        /// </summary>
        public IEnumerable<Hex> FindPath(Hex newPos)
        {
            ValidHexResult pathResult;
            return FindPath(Container.Unit.Placement.Position, newPos, out pathResult);
        }

        public IEnumerable<Hex> FindPath(Hex newPos, out ValidHexResult result)
        {
            return FindPath(Container.Unit.Placement.Position, newPos, out result);
        }

        public IEnumerable<Hex> FindPath(Hex startPos, Hex newPos)
        {
            ValidHexResult pathResult;
            return FindPath(startPos, newPos, out pathResult);
        }

        public IEnumerable<Hex> FindPath(Hex startPos, Hex newPos, out ValidHexResult result)
        {
            var invalidFilter = NavLayer.FieldOccupationFlags.CONTAINER_UNIT | NavLayer.FieldOccupationFlags.HIDDEN_UNIT;

            // The result stays NotReachable unless the target was reached in the flood; after that
            // it carries IsValidEndPoint's verdict. A target that fails either way returns an
            // empty list, never null.
            result = new ValidHexResult(false, InvalidHexReason.NotReachable);

            _map.Navigation.Flood(startPos, NavCostProvider);

            var navNode = _map.Navigation[newPos];
            if (navNode != null && navNode.Previous != null) // don't include start location
            {
                result = _unitMovement.IsValidEndPoint(navNode, invalidFilter);
                if (result.Possible)
                    return _map.Navigation.Backtrack(newPos.X, newPos.Y);
            }
            return new List<Hex>();
        }

        public override void OnOrderVisualized(UnitOrderVisualisationEventArgs eventArgs)
        {
            // Ends the pending state set in ExecuteMoveOrder once a move is visualised; other
            // visualisations are ignored.
            if (eventArgs is MoveUnitEventArgs && _pendingOrder != null)
            {
                _pendingOrder.Pending = false;
                _pendingOrder = null;
            }
        }

        /// <summary>
        /// Placing the unit and moving it both go through CheckTags, so "afloat" matches the hex
        /// the unit ends on.
        /// </summary>
        public void AddToMap(Map map, Hex field, SegmentDirection dir)
        {
            CheckTags(field);
        }

        public void MoveTo(Hex field, SegmentDirection dir)
        {
            CheckTags(field);
        }

        /// <summary>
        /// Only units tagged "amphibious" are affected. A water hex without a street adds "afloat",
        /// and any other hex removes it, so a water hex that carries a street counts as dry.
        /// </summary>
        private void CheckTags(Hex field)
        {
            TagCollection tags = Container.Unit.Tags;
            if (tags != null)
            {
                if (tags.Has("amphibious"))
                {
                    var isWater = _unitMovement.IsWater(field) && !_unitMovement.IsStreet(field);
                    var isAfloat = tags.Has("afloat");

                    if (isAfloat && !isWater)
                    {
                        tags.Remove("afloat");
                    }
                    else if (!isAfloat)
                    {
                        if (isWater)
                            tags.Add("afloat");
                    }
                }
            }
        }

        public Unit OtherUnitMovedOnYou(Unit otherUnit)
        {
            return null;
        }

        public void RemoveFromMap()
        {

        }

        /// <summary>
        /// Any occupation flag rules the hex out, except exactly CONTAINER_UNIT when
        /// allowTransporters is true. A free hex is then checked for visibility, blocking and
        /// enterable terrain.
        /// </summary>
        public bool IsLegalHex(Hex hex, bool allowTransporters)
        {
            var flags = _map.Navigation.GetOccupation(Container.Unit, hex);
            if (flags != NavLayer.FieldOccupationFlags.NONE)
            {
                if ((allowTransporters && (flags == NavLayer.FieldOccupationFlags.CONTAINER_UNIT)))
                    return true;
                return false;
            }

            return _unitMovement.IsLegalHex(hex);
        }

        public void TurnStarted(Game.Player player, bool isRestart)
        {

        }

        public void TurnEnded(Game.Player player)
        {

        }

        /// <summary>
        /// Rebuilds the cost provider so it uses the new team's visibility layer.
        /// </summary>
        public void ChangeTeam(int oldTeam, int newTeam)
        {
            CreateUnitMovement();
        }
    }
}
