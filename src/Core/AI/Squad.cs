/*
 * Groups unit agents into one AI squad and runs their turn in steps. After Prepare, each Act call
 * runs one phase and returns true only when the squad has nothing more to do. A cycle refreshes
 * the units, the operation area, the distribution zone and the targets. It then plans every unit
 * and simulates their attacks into a Forecast that adjusts the shared TargetAcquisition. After
 * planning again, it asks the top-priority member for an order and queues it through the
 * PlayerPerspective. A queued order restarts the cycle, and no order ends it. Membership changes
 * clear the cached operation area so the next cycle rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI
{
	public class Squad
	{
		/// <summary>
		/// Squads start in WakeOnAttack, and Act does nothing until State is set to Active, as the
		/// ActivateSquad action does.
		/// </summary>
		private SquadState _state = SquadState.WakeOnAttack;
		public SquadState State {
			get { return _state; }
			set { _state = value; }
		}
		int _combatRadius = 15;
		public int CombatRadius {
			get { return _combatRadius; }
			set { _combatRadius = value; }
		}

		#region Mission
		public enum SquadMission {
			DefendSquadPosition,
			DefendOperationArea,
			AvoidCombat,
			SearchAndDestroy,
			PatrolPath
		}

		private SquadMission _mission;
		public SquadMission Mission {
			get { return _mission; }
			set { _mission = value; }
		}
		#endregion

		#region Name and Props
		private string _name = "Unnamed_Squad";
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		private Dictionary<string, float> _props = new Dictionary<string, float>();
		public IDictionary<string, float> Properties {
			get { return _props; }
		}
		#endregion

		#region Squad Membership
		private List<UnitAgent> _units = new List<UnitAgent>();
		public IEnumerable<UnitAgent> Members {
			get { return _units; }
		}
		public int MemberCount {
			get { return _units.Count; }
		}
		#endregion

		public int Team {
			get { return _perspective.Team; }
		}

		/// <summary>
		/// Highest Behavior.Priority comes first, with ties broken by the higher Behavior.Rating.
		/// PlanRefined takes the first entry as the unit that acts next.
		/// </summary>
		public IEnumerable<UnitAgent> PriorityOrderedMembers {
			get {
				return (from unit in _units
						orderby unit.Behavior.Priority descending,
						        unit.Behavior.Rating descending
						select unit) as IEnumerable<UnitAgent>;
			}
		}

		readonly PlayerPerspective _perspective;
		readonly TargetAcquisition _targets;
		public TargetAcquisition Targets {
			get { return _targets; }
		}

		ValueZone _distributionZone = new ValueZone();
		public ValueZone Distribution { get { return _distributionZone; } }

		ValueZone _operationArea = new ValueZone();
		public ValueZone OperationArea {
			get { return _operationArea; }
		}

		/// <summary>
		/// Center the current operation area was built from. It is compared with the newly chosen
		/// center so the distance field is recomputed only when the center moves.
		/// </summary>
		Hex _operationAreaCenter; // work variable to detect updates to cached field
		/// <summary>
		/// Reference point the operation area is built around, unless SearchAndDestroy replaces it
		/// with the target group position.
		/// </summary>
		Hex _operationAreaRefPoint;
		public Hex OperationAreaCenter {
			get { return _operationAreaRefPoint; }
			set { _operationAreaRefPoint = value; }
		}

		public Squad( PlayerPerspective perspective )
		{
			_perspective = perspective;
			_targets     = new TargetAcquisition( perspective );
		}

		#region Unit Assignment

		/// <summary>
		/// Sets the unit's back-reference and clears the operation area so UpdateOperationArea
		/// rebuilds it for the new membership.
		/// </summary>
		public void Add( UnitAgent unit )
		{
			unit.Squad = this;
			_units.Add( unit );
			_operationArea.Clear();
		}

		public void Remove( UnitAgent unit )
		{
			unit.Squad = null;
			_units.Remove( unit );
			_operationArea.Clear();
		}
		#endregion

		#region AI

		/// <summary>
		/// Starts as None, so Act reports finished until Prepare has been called.
		/// </summary>
		Phase _nextPhase;

		public void Prepare()
		{
			_nextPhase = Phase.Prepare;
		}

		/// <summary>
		/// Returns true when the squad is done for now: it is not Active, no member is on the map,
		/// or the phases reached None. Otherwise one phase runs per call and false is returned, so
		/// the caller keeps calling until true.
		/// </summary>
		public bool Act()
		{
			if( State != SquadState.Active ) {
				return true;
			}

			// nothing to do if no unit is on the map
			var activeUnits = _units.Where( u => u.Unit.Placement.IsOnMap );
			if( activeUnits.Count() == 0 ) {
				return true;
			}

			return NextPhase();
		}

		private bool NextPhase()
		{
			string unused = _nextPhase.ToString();

			bool finished = false;

			switch( _nextPhase ) {

				case Phase.None:
					finished = true;
					break;

				// The operation area is updated before the targets because UpdateTargets searches
				// around SquadFocus, which reads the operation area center.
				case Phase.Prepare:
					PrepareUnits();
					UpdateOperationArea();
					UpdateDistributionZone();
					UpdateTargets();
					_nextPhase = Phase.PlanRough;
					break;

				case Phase.PlanRough:
					foreach( var each in _units ) {
						each.Plan();
					}
					_nextPhase = Phase.Simulate;
					break;
					
				// Every unit adds its expected attacks to one shared Forecast, which then adjusts
				// the targets before the refined plan.
				case Phase.Simulate:
					var forecast = new Forecast();
					foreach( var each in _units ) {
						each.Simulate( forecast );
					}
					_targets.AdjustBy( forecast );
					_nextPhase = Phase.PlanRefined;
					break;
					
				case Phase.PlanRefined:
					// make sure the next steps are available to this squad
					foreach( var each in _units ) {
						each.Plan();
					}

					// Only the top-priority member acts per cycle. An order sends the squad back
					// to Prepare so the next choice is made on fresh state. No order, or no
					// members, ends the turn with None.
					UnitAgent nextUnit = PriorityOrderedMembers.FirstOrDefault();
					Order order = nextUnit != null ? nextUnit.Act() : null;
					if( order != null ) {
						_perspective.QueueOrder( order );
						_nextPhase = Phase.Prepare;
					} else {
						_nextPhase = Phase.None;
					}
					break;

			}

			return finished;
		}

		void PrepareUnits()
		{
			foreach( var each in _units ) {
				each.Prepare();
			}
		}

		/// <summary>
		/// The center is the reference point, or for SearchAndDestroy the position of attackable
		/// targets found within CombatRadius of the squad position.
		/// </summary>
		private void UpdateOperationArea()
		{
			Hex opCenter = _operationAreaRefPoint;

			if( _mission == SquadMission.SearchAndDestroy ) {
				Targets.Clear();
				Targets.FindAttackableTargets( SquadPosition, _combatRadius );
				Targets.GetTargetGroupPosition( ref opCenter );
			}

			// A default Hex means no center: the area is emptied and that state is remembered.
			if( opCenter == new Hex() ) {
				_operationArea.Clear();
				_operationAreaCenter = opCenter;
				return;
			}

			// The area is rebuilt only when the center moved or a membership change emptied it.
			// Distance values are scaled by 0.01.
			if( opCenter != _operationAreaCenter || _operationArea.Empty ) {
				var squadCosts = new SquadMoveCostProvider( this, _perspective.Game.Map );
				_operationAreaCenter = opCenter;
				_operationArea.Clear();
				_operationArea.AddValues( _perspective.ComputeDistanceField( opCenter, squadCosts ) );
				_operationArea.ScaleValues( 0.01f );
			}
		}

		/// <summary>
		/// Point the targets are searched around. It is the squad's average position when there is
		/// no operation area or the mission is PatrolPath or DefendSquadPosition; otherwise it is
		/// the operation area center.
		/// </summary>
		public Hex SquadFocus {
			get {
				if( _operationArea.Empty || _mission == SquadMission.PatrolPath || _mission == SquadMission.DefendSquadPosition ) {
					return SquadPosition;
				} else {
					return _operationAreaCenter;
				}
			}
		}

		public void UpdateTargets()
		{
			Targets.Clear();
			Targets.FindTargets( SquadFocus, _combatRadius );
			Targets.FindBoons( SquadFocus, _combatRadius );
		}

		/// <summary>
		/// Each unit with movement points gets a distance field from a DistanceProvider. That
		/// provider charges 100 per full move allowance and refuses to go past a combined cost of 4
		/// * 100, which is four moves.
		/// </summary>
		public void UpdateDistributionZone()
		{
			_distributionZone.Clear();
			int touchRequirement = 0;
			ValueZone touchScore = new ValueZone();
			foreach( var each in _units ) {
				MovementModule movement = each.Unit.Modules.FindFirst<MovementModule>();
				if( movement != null && movement.MovementPoints > 0 ) {
					INavNodeCostProvider distCost = new DistanceProvider( movement, _perspective.Game.Map, 4 );
					var openMoveZone = _perspective.ComputeDistanceField( each.Position, distCost );
					var fieldValues = openMoveZone.ToList();
					int availableMoveActions = each.CountAvailableMoveActions();
					// Move actions the unit still has are deducted at 100 each. A field at cost
					// 250 with 2 actions left becomes max(0, 250 - 200) = 50.
					if( availableMoveActions > 0 ) {
						// account for planned moves already
						foreach( FieldValue each2 in fieldValues ) {
							each2.Value = Math.Max( 0, each2.Value - availableMoveActions * 100 );
						}
					}
					_distributionZone.AddValues( fieldValues );
					touchRequirement++;
					// Each reachable field is touched with 1 per unit, and touchRequirement counts
					// the units that contributed.
					touchScore.AddValues( fieldValues.Select( fv => fv.Field ), 1 );
				}
			}

			// Fields touched fewer times than there are contributing units are dropped. Scaling by
			// 0.01 then turns 100 per move into 1 per move.
			var undesiredAreas = touchScore.FieldValues.Where( fv => fv.Value < touchRequirement ).Select( fv => fv.Field );
			_distributionZone.Remove( undesiredAreas );
			_distributionZone.ScaleValues( 0.01f );
		}

		public void Disband()
		{
			_units.Clear();
			_operationArea.Clear();
		}

		private void PrintForecast( Forecast forecast )
		{
			Logger.Log( "***Damage Forecast***", LogLevel.Log );

			foreach( var unit in forecast.AttackedEnemies ) {
				var details = forecast.GetDetails( unit );
				Logger.Log( details.NumberOfAttacks + " attacks cause Unit " + unit.UniqueID + " to lose " + details.IncomingDamage + " of it's " + details.Hitpoints + " HP. " + details.NumberOfCounterAttacks + "/" + details.Shootbacks + " Shootbacks used!", LogLevel.Log );
			}
		}
		#endregion

		/// <summary>
		/// Integer average of the member positions, truncated: members at (2,3) and (5,4) give
		/// (3,3). With no members, a default Hex is returned.
		/// </summary>
		public Hex SquadPosition {
			get {
				if( _units.Count == 0 ) {
					return new Hex();
				}

				int x = 0, y = 0;
				foreach( var each in _units.Select( unit => unit.Position ) ) {
					x += each.X;
					y += each.Y;
				}
				return new Hex( x / _units.Count, y / _units.Count );
			}
		}

		#region States

		public enum SquadState {
			Passive,
			Active,
			WakeOnAttack
		}

		private enum Phase {
			None,
			Prepare,
			PlanRough,
			Simulate,
			PlanRefined,
			Act
		}
		#endregion
	}
}
