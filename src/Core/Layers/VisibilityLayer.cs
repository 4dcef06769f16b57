/*
 * Keeps one team's fog of war on a hex grid, where each cell node holds the set of viewers that
 * currently see it, an always-visible flag and a discovered flag. Registering, updating or
 * removing a viewer (such as a VisionBeacon) reruns a cost-limited flood fill from the viewer's
 * position, spending the jam factor of each ground field entered. FireUpdates then raises the
 * visibility event and passes each newly discovered cell to the trigger layer with this layer's
 * team. Nodes and their neighbour links exist only after SetSize; the size constructor calls it,
 * the team constructor does not.
 */
using Pixelpracht.Geometry2D;
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Layers
{
    public class VisibilityLayer
    {
        /// <summary>
        /// Default Cost given to every VisNode.
        /// </summary>
        public const int MIN_COST = 10;

        /// <summary>
        /// Raised with EventArgs.Empty after every registration change, before discovery
        /// notifications go out.
        /// </summary>
        public event EventHandler OnVisiblityChanged;

        /// <summary>
        /// One node per cell, built by SetSize.
        /// </summary>
        private HexMap<VisNode> _visData;
        /// <summary>
        /// Viewers currently signed in; membership decides whether RegisterViewer adds a viewer or
        /// refreshes it.
        /// </summary>
        private List<IViewer> _viewers;
        /// <summary>
        /// Cells discovered since the last FireUpdates; FireUpdates empties it.
        /// </summary>
        private List<Hex> _pendingDiscoveredFields;
        /// <summary>
        /// Supplies the jam factor of each field that SignIn spends from a viewer's vision points.
        /// </summary>
        private HexFieldMap _groundMap;
        /// <summary>
        /// Team passed with each discovery notification.
        /// </summary>
        private int _team;
        /// <summary>
        /// Receives discovery notifications; only the team constructor sets it.
        /// </summary>
        private TriggerLayer _triggerLayer;

        /// <summary>
        /// Initial flags for every node SetSize builds; only the size constructor sets them, so
        /// otherwise they stay false.
        /// </summary>
        bool _defaultVisible;
        bool _defaultDiscovered;
        
        /// <summary>
        /// Beacons are also registered as viewers, so each one reveals cells like a unit does.
        /// </summary>
        private List<VisionBeacon> _beacons;
        public IEnumerable<VisionBeacon> Beacons
        {
            get
            {
                return _beacons;
            }
        }

        public int Width
        {
            get
            {
                return _visData.Width;
            }
        }

        public int Height
        {
            get
            {
                return _visData.Height;
            }
        }

        public VisNode this[int x, int y]
        {
            get
            {
                return _visData.GetData(x, y);
            }
            set
            {
                _visData.SetData(x, y, value);
            }
        }

        public VisNode this[Hex p]
        {
            get
            {
                return _visData.GetData(p.X, p.Y);
            }
            set
            {
                _visData.SetData(p.X, p.Y, value);
            }
        }

        public int Team
        {
            get
            {
                return _team;
            }
        }

        /// <summary>
        /// Allocates an empty grid; SetSize must run before cells exist.
        /// </summary>
        public VisibilityLayer(HexFieldMap groundMap, TriggerLayer triggerLayer, int team)
        {
            _beacons = new List<VisionBeacon>();
            _visData = new HexMap<VisNode>();
            _viewers = new List<IViewer>();
            _pendingDiscoveredFields = new List<Hex>();
            _groundMap = groundMap;
            _triggerLayer = triggerLayer;
            _team = team;
        }

        /// <summary>
        /// Builds the grid at once with fixed default flags but no ground map or trigger layer.
        /// </summary>
        public VisibilityLayer(int width, int height, bool discovered, bool visible) 
        {
            _beacons = new List<VisionBeacon>();
            _visData = new HexMap<VisNode>();
            _defaultVisible = visible;
            _defaultDiscovered = discovered;
            _viewers = new List<IViewer>();
            _pendingDiscoveredFields = new List<Hex>();
            SetSize(width, height);
        }

        /// <summary>
        /// Drops all beacons first, then rebuilds every node with the default flags and an empty
        /// viewer set. Links are filled in a second pass, because every neighbour node must exist
        /// before GetAdjacentData can return it.
        /// </summary>
        public void SetSize(int width, int height)
        {
            ClearBeacons();
            _visData.SetSize(width, height);
            for (int x = 0; x < _visData.Width; x++)
            {
                for (int y = 0; y < _visData.Height; y++)
                {
                    VisNode node = new VisNode(x, y);
                    node.Links = null;
                    node.Viewers = new HashSet<IViewer>();
                    node.AlwaysVisible = _defaultVisible;
                    node.Discovered = _defaultDiscovered;
                    _visData[x, y] = node;
                }
            }
            foreach (Hex position in _visData.Keys)
            {
                _visData[position].Links = new List<VisNode>(_visData.GetAdjacentData(position));
            }
        }

        /// <summary>
        /// Deregistering each beacon removes it from every cell it saw before the list is emptied.
        /// </summary>
        public void ClearBeacons()
        {
            foreach (VisionBeacon beacon in _beacons)
            {
                DeregisterViewer(beacon);
            }
            _beacons.Clear();
        }

        internal void AddBeacon(VisionBeacon beacon)
        {
            Utils.Logger.Log("Add beacon!", Utils.LogLevel.Log);
            // Removing any beacon with the same ID first keeps IDs unique, so re-adding a moved
            // beacon replaces its old vision with a fresh flood fill.
            RemoveBeacon(beacon.ID);
            _beacons.Add(beacon);
            RegisterViewer(beacon);
        }

        /// <summary>
        /// Removes only the first beacon with this ID and does nothing if none matches.
        /// </summary>
        internal void RemoveBeacon(string id)
        {
            VisionBeacon beacon = null;
            foreach (var searchedBeacon in _beacons)
            {
                if (searchedBeacon.ID == id)
                {
                    beacon = searchedBeacon;
                    break;
                }
            }
            if (beacon != null)
            {
                _beacons.Remove(beacon);
                DeregisterViewer(beacon);
            }
        }

        /// <summary>
        /// A new viewer is signed in and updates fire; an already known viewer is recomputed
        /// through UpdateViewer instead.
        /// </summary>
        public void RegisterViewer(IViewer viewer) {
            if (!_viewers.Contains(viewer))
            {
                _viewers.Add(viewer);
                SignIn(viewer);
                FireUpdates();
            }
            else
            {
                UpdateViewer(viewer);
            }
        }

        /// <summary>
        /// Unknown viewers are ignored and no event fires.
        /// </summary>
        public void DeregisterViewer(IViewer viewer)
        {
            if (_viewers.Contains(viewer))
            {
                _viewers.Remove(viewer);
                SignOut(viewer);
                FireUpdates();
            }
        }

        /// <summary>
        /// Call after a viewer moved or its VisionPoints changed: its old cells are cleared and the
        /// fill reruns. Unregistered viewers are ignored.
        /// </summary>
        public void UpdateViewer(IViewer viewer)
        {
            if (_viewers.Contains(viewer))
            {
                SignOut(viewer);
                SignIn(viewer);
                FireUpdates();
            }
        }

        public bool IsVisible(Hex hex)
        {
            return IsVisible(hex.X, hex.Y);
        }

        public bool IsVisible(int x, int y)
        {
            // A missing node counts as not visible.
            VisNode node = _visData[x, y];
            if (node != null)
            {
                return node.Visible;
            }
            return false;
        }

        public bool IsDiscovered(Hex hex)
        {
            return IsDiscovered(hex.X, hex.Y);
        }

        public bool IsDiscovered(int x, int y)
        {
            VisNode node = _visData[x, y];
            if (node != null)
            {
                return node.Discovered;
            }
            return false;
        }

        /// <summary>
        /// Returns the positions of nodes that match the predicate.
        /// </summary>
        public IEnumerable<Hex> Select(Predicate<VisNode> predicate)
        {
            return _visData.Select(predicate);
        }

        public IEnumerable<Hex> SelectIn(Rectangle2D region, Predicate<VisNode> predicate)
        {
            return _visData.SelectIn(region, predicate);
        }

        /// <summary>
        /// The visibility event fires first, then the discovery notifications.
        /// </summary>
        private void FireUpdates()
        {
            FireVisibilityChanged();

            if (_pendingDiscoveredFields.Count > 0)
            {
                // The list is swapped out before the loop, so cells discovered by trigger handlers
                // during the loop go into the new list instead of changing the one being iterated.
                List<Hex> processedFields = _pendingDiscoveredFields;
                _pendingDiscoveredFields = new List<Hex>();

                foreach (Hex fieldPos in processedFields)
                {
                    _triggerLayer.FireFieldDiscovered(fieldPos, _team);
                }
            }
        }

        /// <summary>
        /// Cost-limited flood fill from the viewer's field using a FIFO queue. A node can be queued
        /// again whenever a cheaper path reaches it, so each cell ends with its lowest total jam
        /// cost within the viewer's budget.
        /// </summary>
        private void SignIn(IViewer viewer)
        {
            VisNode next;
            Hex position = viewer.Position;
            int visionPoints = viewer.VisionPoints;

            foreach (VisNode currentNode in _visData.Values)
            {
                // Costs left by an earlier SignIn would block cheaper paths for this viewer, so
                // every node is reset.
                currentNode.CombinedCost = int.MaxValue;
                currentNode.Previous = null;
            }

            next = _visData[position];
            // If the position has no node, the viewer sees nothing and is added to no cell.
            if (next == null)
                return;

            SetDiscovered(next);
            next.Viewers.Add(viewer);
            next.CombinedCost = 0;

            Queue<VisNode> nodesToExplore = new Queue<VisNode>();
            nodesToExplore.Enqueue(next);

            while (nodesToExplore.Count > 0)
            {
                next = nodesToExplore.Dequeue();
                foreach (var nextAdjacent in next.Links)
                {
                    int jamFactor = _groundMap.GetGroundDefinitionOfField(new Hex(nextAdjacent.X, nextAdjacent.Y)).JamFactor;

                    // Fields with a jam factor of zero or less are never entered. The cost test is
                    // written as a subtraction so that int.MaxValue on unreached nodes cannot
                    // overflow. Example: with 25 vision points and jam 10 everywhere, neighbours
                    // cost 10 and the second ring costs 20, but the third ring would cost 30 and
                    // stays unseen.
                    if (jamFactor > 0 && next.CombinedCost + jamFactor <= visionPoints && next.CombinedCost < nextAdjacent.CombinedCost - jamFactor)
                    {
                        nextAdjacent.CombinedCost = next.CombinedCost + jamFactor;
                        nextAdjacent.Previous = next;
                        nodesToExplore.Enqueue(nextAdjacent);
                        nextAdjacent.Viewers.Add(viewer);
                        SetDiscovered(nextAdjacent);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the viewer from every node, so each cell's Visible falls back to AlwaysVisible
        /// or its other viewers.
        /// </summary>
        private void SignOut(IViewer viewer)
        {
            foreach (VisNode node in _visData.Values)
            {
                node.Viewers.Remove(viewer);
            }
        }

        /// <summary>
        /// A cell is marked and queued only on its first discovery, so it is reported at most once
        /// until SetSize rebuilds the nodes.
        /// </summary>
        private void SetDiscovered(VisNode next)
        {
            if (!next.Discovered)
            {
                next.Discovered = true;
                _pendingDiscoveredFields.Add(new Hex(next.X, next.Y));
            }
        }

        private void FireVisibilityChanged()
        {
            if (this.OnVisiblityChanged != null)
                this.OnVisiblityChanged(this, EventArgs.Empty);
        }

        public class VisNode
        {
            public enum Direction
            {
                North,
                NorthEast,
                SouthEast,
                South,
                SouthWest,
                NorthWest
            }

            public int X;
            public int Y;
            public int Cost = MIN_COST;
            /// <summary>
            /// Node this one was reached from on its cheapest path in the latest SignIn.
            /// </summary>
            public VisNode Previous;
            public HashSet<IViewer> Viewers;
            public List<VisNode> Links;
            /// <summary>
            /// Cheapest jam cost from the latest SignIn's start; int.MaxValue means the node was
            /// not reached.
            /// </summary>
            public int CombinedCost;
            public bool AlwaysVisible;
            public bool Discovered;

            public VisNode(int x, int y)
            {
                X = x;
                Y = y;
            }

            public bool Visible
            {
                get
                {
                    // A cell is visible if it is flagged always visible or if at least one viewer
                    // currently sees it.
                    return AlwaysVisible || Viewers.Count > 0;
                }
            }
        }

        public interface IViewer
        {
            /// <summary>
            /// Budget that jam factors are subtracted from during SignIn.
            /// </summary>
            int VisionPoints { get; }
            /// <summary>
            /// Field where the flood fill starts.
            /// </summary>
            Hex Position { get; }
        }
    }
}
