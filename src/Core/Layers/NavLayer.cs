/*
 * Holds the hex grid used for pathfinding. Each cell is a node with links to its in-grid
 * neighbours and a list of blockers that report occupation flags for a given unit. SetSize builds
 * the nodes first and then links them. Flood runs a cost search outward from a start hex, storing
 * in each node its cheapest known cost and the node it was reached from. Backtrack then reads a
 * path out of those back-links. The dirty-bounds fields mark the rectangle that Clear must reset
 * before the next search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Layers
{
public class NavLayer : HexMap<NavLayer.NavNode>
{
	/// <summary>
	/// Bit values that can be combined; BLOCKED_FOR_ALL sets all of the lower 24 bits, so it covers
	/// the three named bits as well.
	/// </summary>
	public enum BlockFlags {
		BLOCKED_FOR_GROUND = 1 << 0,
		BLOCKED_FOR_SEA    = 1 << 1,
		BLOCKED_FOR_AIR    = 1 << 2,
		BLOCKED_FOR_ALL = 0x00FFFFFF
	}

    public interface IBlocker
	{
		/// <summary>
		/// Flags is passed by ref so that each blocker on a field can add to the result built up by
		/// the blockers before it.
		/// </summary>
		void GetOccupationFlags(Unit unit, Hex field, ref FieldOccupationFlags flags);
	}
	
    public class NavNode : IComparable<NavNode>
    {
        public int X;
        public int Y;
        /// <summary>
        /// Matches MIN_COST below.
        /// </summary>
        public int DefaultCost = 10;

        public NavNode Previous;
        public List<NavNode> Links;
        public List<IBlocker> Blocker;
		
		public NavNode ListNext;
		public int CombinedCost;
		public double Heuristic;
		public int SqrDistToGoal;
		
		public NavNode(int x, int y)
		{
			X = x;
			Y = y;
		}
		
		public Hex Field { get {
			return new Hex(X, Y);
		} }
		
        public int CompareTo(NavNode other)
        {
            return (int)(other.Heuristic - this.Heuristic);

        }
		
		/// <summary>
		/// Returns NONE when the node has no blockers; otherwise each registered blocker in turn
		/// updates the same flags value for this unit and field.
		/// </summary>
		public FieldOccupationFlags GetOccupation(Unit unit)
		{
			var res = FieldOccupationFlags.NONE;
			if (Blocker != null && Blocker.Count > 0) {
				foreach (var blocker in Blocker) {
					blocker.GetOccupationFlags(unit, this.Field, ref res);
				}
			}
			return res;
		}
	}
	
    [Flags]
	public enum FieldOccupationFlags
	{
		NONE = 0,
		BLOCKED = 1 << 0,
		PASSABLE_UNIT = 1 << 1,
		CONTAINER_UNIT = 1 << 2,
		HIDDEN_UNIT = 1 << 3,
		ENEMY_UNIT = 1 << 4
	}

    public const int MIN_COST = 10;
	public readonly int Margin = 1;
	
	/// <summary>
	/// Every node is created in the first pass, because the second pass links each node to its
	/// neighbours and needs them all to exist.
	/// </summary>
	public override void SetSize(int width, int height)
	{
		base.SetSize(width, height);
		
		for (int x=0; x<Width; ++x)
		{
			for (int y=0; y<Height; ++y)
			{
			    var node = new NavNode(x,y);
			    node.Links = null;
				this[x,y] = node;
			}
		}
		
		for (int x=0; x<Width; ++x)
		{
			for (int y=0; y<Height; ++y)
			{
								
				NavNode node = this[x,y];
			    IEnumerable<NavNode> adjacentData = GetAdjacentData(x, y);
			    // No link ever points into the margin ring. With Width 10 and Margin 1, only nodes
			    // with x from 1 to 8 can be link targets, though margin nodes still link inward.
			    node.Links = new List<NavNode>(adjacentData.Where((n) => !IsMargin(n.X, n.Y)));
			}
		}
        
		// Marks the whole grid dirty, so the first Clear resets every node.
		FlagEverythingUsed();
	}

    private bool IsMargin(int x, int y)
    {
        return x < Margin || y < Margin || x >= Width - Margin || y >= Height - Margin;
    }
	
	int _dirtyX1;
	int _dirtyY1;
	int _dirtyX2;
	int _dirtyY2;
	
	/// <summary>
	/// Resets search state only inside the dirty rectangle, then empties that rectangle. Every node
	/// gets CombinedCost int.MaxValue, which Flood treats as not yet reached.
	/// </summary>
	internal void Clear()
	{
		// use the flags to dinamically update only the needet parts	
		for (int x=_dirtyX1; x<=_dirtyX2; ++x) {
			for (int y=_dirtyY1; y<=_dirtyY2; ++y) {
				var node = this[x,y];
				node.CombinedCost = int.MaxValue;
				node.Heuristic = int.MaxValue;
				node.Previous = null;
				node.ListNext = null;
			}
		}
		
		ClearUsedFlags();	// reset bounds check
	}
	
	private void FlagUsed(int x, int y) {
		_dirtyX1 = Math.Min(_dirtyX1, x);
		_dirtyY1 = Math.Min(_dirtyY1, y);
		_dirtyX2 = Math.Max(_dirtyX2, x);
		_dirtyY2 = Math.Max(_dirtyY2, y);
	}
		
	private void FlagEverythingUsed() {
		_dirtyX1 = 0;
		_dirtyY1 = 0;
		_dirtyX2 = this.Width-1;
		_dirtyY2 = this.Height-1;
	}
	
	/// <summary>
	/// Sets an inverted, empty range (X1 = Width, X2 = -1), so Clear's loops run zero times until
	/// the bounds are widened again.
	/// </summary>
	private void ClearUsedFlags() {
		_dirtyX1 = this.Width;
		_dirtyY1 = this.Height;
		_dirtyX2 = -1;
		_dirtyY2 = -1;
	}
	
	/// <summary>
	/// Ignores fields without a node, creates the list on first use and never adds the same blocker
	/// twice.
	/// </summary>
	public void RegisterBlocker(Hex field, IBlocker blocker)
	{
		NavNode node = this[field];
		if (node != null) {
			if (node.Blocker == null) {
				node.Blocker = new List<IBlocker>();
			}
			if (!node.Blocker.Contains(blocker)) {
				node.Blocker.Add(blocker);
			}
		}
	}

    public void DeregisterBlocker(Hex field, IBlocker blocker)
    {
        NavNode node = this[field];
        if (node != null)
        {
            if (node.Blocker != null)
            {
                if (node.Blocker.Contains(blocker))
                {
                    node.Blocker.Remove(blocker);
                }
            }
        }
    }
	
	internal FieldOccupationFlags GetOccupation(Unit unit, Hex field)
	{
		var res = this[field];
		if (res != null) {
			return res.GetOccupation (unit);
		}
		// A field with no node counts as blocked, so it is never entered.
		return FieldOccupationFlags.BLOCKED;
	}


	/// <summary>
	/// Walks Previous links from the target back to the start and inserts each hex at the front.
	/// For a start A reached through B to C, this gives [B, C]. The start itself is left out
	/// because its Previous is null. An unreached target or the start hex gives an empty list.
	/// </summary>
	public List<Hex> Backtrack(int targetX, int targetY) {

		List<Hex> path = new List<Hex> ();
		
		NavNode node = this [targetX, targetY];
		if (node == null || node.Previous == null) {
            return path; // start field can't be the goal
		}
		while (node.Previous != null)
		{
			path.Insert(0, new Hex(node.X, node.Y));
			node = node.Previous;
		}
		return path;
	}

	/// <summary>
	/// Label-correcting search. A node goes back on the queue each time a cheaper cost to it is
	/// found, so its final CombinedCost is the lowest found by the time the queue is empty.
	/// Afterwards the whole grid is flagged dirty for the next Clear.
	/// </summary>
	public void Flood(Hex start, INavNodeCostProvider costSource) {
		this.Clear();
		
        NavNode node = this[start];
        node.CombinedCost = 0;

		Queue<NavNode> queue = new Queue<NavNode>();
		queue.Enqueue(node);

		while (queue.Count > 0)
		{
			node = queue.Dequeue();
			var nodeField = new Hex(node.X, node.Y);
			foreach (NavNode neighbour in node.Links)
			{
				var neighbourField = new Hex(neighbour.X, neighbour.Y);

                int cost = costSource.GetNodeEntryCost(neighbourField, node.CombinedCost, nodeField);                
                // A negative cost means the neighbour cannot be entered from this node.
                if (cost >= 0)
				{
                    // The start node has no Previous, so the node itself stands in as the
                    // predecessor for the turn check in Validate.
                    var predecessor = node.Previous != null ? node.Previous.Field : nodeField;
                    
					if (costSource.Validate(predecessor, nodeField, neighbourField))
					{
						// Same as node + cost < neighbour cost, so the sum is never formed.
						// Example: node 20, cost 10, neighbour at int.MaxValue gives 20 < MaxValue
						// - 10, which is true, so the neighbour becomes 30. The start keeps cost 0
						// because no non-negative cost can beat it.
						if (node.CombinedCost < neighbour.CombinedCost - cost)
						{
		                    neighbour.CombinedCost = node.CombinedCost + cost;
		                    neighbour.Previous = node;	// remember path
							queue.Enqueue(neighbour);
						}
					}
				}
			}
		}
		
		FlagEverythingUsed();
	}
}
}
