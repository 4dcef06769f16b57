/*
 * Ties one unit's perspective to a behavior tree so the AI can prepare, plan and act for that
 * unit. Prepare clears the perspective's cache and Plan lets the tree choose what to do. Act and
 * Simulate forward to the tree only while its priority is positive. Unit, Position and Squad read
 * through to the perspective, and the Squad setter writes back to it.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.AI.Behavior;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
	public class UnitAgent
	{
		private readonly UnitPerspective _perspective;

		private RootNode _behaviorRoot;
		
		public UnitAgent(UnitPerspective perspective)
		{
			_perspective = perspective;
			_behaviorRoot = new RootNode();
		}

		public Unit Unit
		{
			get
			{
				return _perspective.Unit;
			}
		}

		public Hex Position
		{
			get
			{
				return _perspective.Position;
			}
		}

		/// <summary>
		/// Joker actions count as move actions, so a unit with one Move and one Joker available
		/// reports 2.
		/// </summary>
		public int CountAvailableMoveActions()
		{
			List<Units.Action> actions = _perspective.AvailableActions.ToList();
			int moveActionCount = 0;
			foreach (Units.Action action in actions)
			{
				if (action.Type == ActionType.Move)
				{
					moveActionCount++;
				}
				if (action.Type == ActionType.Joker)
				{
					moveActionCount++;
				}
			}
			return moveActionCount;
		}
		
		public void Plan()
		{
			_behaviorRoot.Plan();
		}

		public Order Act()
		{
			// A priority of zero means the tree has nothing to do, so Act returns null instead of
			// an order and callers must handle null.
			if (_behaviorRoot.Priority > 0)
				return _behaviorRoot.Act();
			return null;
		}
		
		public void Simulate(Forecast forecast)
		{
			if (_behaviorRoot.Priority  > 0)
				_behaviorRoot.Simulate(forecast);
		}

		public RootNode Behavior
		{
			get
			{
				return _behaviorRoot;
			}
		}

		public Squad Squad
		{
			get
			{
				return _perspective.Squad;
			}
			set
			{
				_perspective.Squad = value;
			}
		}

		public void Prepare()
		{
			_perspective.ClearCache();
		}
	}
}
