namespace GalsaNia.BW.Game.Core.Input {
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using UnitEventArgs = GalsaNia.BW.Game.Core.Units.UnitEventArgs;

/// <summary>
/// Basic input mode for issuing a move action
/// </summary>
public class MoveUnitInputMode : BaseInputMode {
	/// <summary>
	/// Gets the unit of this input mode.
	/// </summary>
	/// <value>
	/// The unit.
	/// </value>
	public Unit Unit { get { return unit; } }

	private Unit unit;
	private UnitManager unitManager;

	private bool navLayerInvalid;

	private List<Hex> pathingResult;

	/// <summary>
	/// True while the mouse hovers the range display is allowed to show; recomputed at the start of
	/// every update.
	/// </summary>
	private bool _canMove;
	//Input mode should stay in waiting mode until that info has been passed through to visualisation.
	private int _awaitingOrderVisualized;
	private int _awaitingOrderReceived;

	private List<AttackResult> _attackResults;

	private MovementModule _movement;
	private VisualisationModule _visualisation;

	private InteractModule _interaction;

	private ThreatOverlay _threatHighlight;
	private Overlay _selectedUnitHighlight;
	private Overlay _targetUnitHighlight;
	private MobilityOverlay _pathHighlight;
	private AttackRangeOverlay _attackRangeHighlight;
	private AttackRangeOverlay _attackRangeHighlightSelf;
	private ValidHexResult _validHexResult;
	private Unit _previewTarget;

	/// <summary>
	/// Initializes a new instance of the <see cref="MoveUnitInputMode"/> class.
	/// </summary>
	/// <param name="unit">The unit.</param>
	/// <param name="map">The map.</param>
	public MoveUnitInputMode(Unit unit, UnitManager unitManager, Map map) : base(map) {
		this.unit = unit;
		_movement = unit.Modules.FindFirst<MovementModule>();
		_visualisation = unit.Modules.FindFirst<VisualisationModule>();
		// Subscriptions made here are undone in Stop; a mode that is never stopped keeps receiving
		// the unit's events.
		if (_visualisation != null)
			_visualisation.VisualizeSpecialAnimation += OnVisualizeSpecialAnimation;
		unit.OrderVisualized += OnOrderVisualized;
		unit.OrderReceived += OnOrderReceived;
		_interaction = unit.Modules.FindFirst<InteractModule>();
		this.map = map;
		this.unitManager = unitManager;
		navLayerInvalid = true;
		_awaitingOrderVisualized = 0;
		_awaitingOrderReceived = 0;
		_pathHighlight = new MobilityOverlay(map.Highlights);
		_threatHighlight = new ThreatOverlay(map.Highlights);
		_selectedUnitHighlight = new Overlay(map.Highlights);
		_targetUnitHighlight = new Overlay(map.Highlights);
		_attackRangeHighlight = new AttackRangeOverlay(map.Highlights, map.Visibility);
		_attackRangeHighlightSelf = new AttackRangeOverlay(map.Highlights, map.Visibility);
	}

	private void OnVisualizeSpecialAnimation(object sender, UnitEventArgs.SpecialAnimationEventArgs e) {
		// A special animation wipes every overlay. The accessibleStyle argument is ignored,
		// because each overlay is cleared instantly.
		DestroyAllHighlights(HighlightSet.Behavior.Shrink);
	}

	/// <summary>
	///	Should be recieved when an order has been visualized via the event <see cref="Unit.OrderVisualized" />.
	/// </summary>
	/// <param name='e'>
	///   Event data.
	/// </param>
	private void OnOrderVisualized(object sender, System.EventArgs e) {
		navLayerInvalid = true;
		// An event that arrives with no pending order drives the counter below zero, and update()
		// then stays off until later orders bring it back to zero.
		_awaitingOrderVisualized--;
		if (_awaitingOrderVisualized == 0) update();
	}

	/// <summary>
	///	Should be recieved when an order has been received via the event <see cref="Unit.OrderReceived" />.
	/// </summary>
	/// <param name='e'>
	///   Event data.
	/// </param>
	private void OnOrderReceived(object sender, OrderEventArgs e) {
		navLayerInvalid = true;
		_awaitingOrderReceived--;
		if (_awaitingOrderReceived == 0) update();
	}

	private void evaluateCanMove() {
		// A unit without a movement module is treated as unable to move. Every path lookup below
		// is guarded by this flag.
		_canMove = _movement != null ? _movement.CanMove() : false;
	}

	public override void Stop() {
		base.Stop();
		if (_visualisation != null)
			_visualisation.VisualizeSpecialAnimation -= OnVisualizeSpecialAnimation;
		unit.OrderVisualized -= OnOrderVisualized;
		unit.OrderReceived -= OnOrderReceived;
		// Previews go first so that no health module keeps showing attack numbers after the mode
		// ends.
		clearTargets();
		clearCombatPreview();
		DestroyAllHighlights();
	}

	private void DestroyAllHighlights(HighlightSet.Behavior accessibleStyle = HighlightSet.Behavior.Shrink) {
		_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
		_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
		_selectedUnitHighlight.Clear(HighlightSet.Behavior.Instant);
		_threatHighlight.Clear(HighlightSet.Behavior.Instant);
		_targetUnitHighlight.Clear(HighlightSet.Behavior.Instant);
		_pathHighlight.Clear(HighlightSet.Behavior.Instant);
	}

	/// <summary>
	/// Handles a change in mouse cursor hex position.
	/// </summary>
	/// <param name="mouseOverHex"></param>
	public override void setMouseOverHex(Hex? mouseOverHex) {
		base.setMouseOverHex(mouseOverHex);
		var actions = this.unit.Modules.FindFirst<ActionModule>();
		if (actions == null)
			return;
		Action foundAction = null;
		CanInteractResult interactResult = null;
		if (this.mouseOverUnit != null && _interaction != null) {
			// Interaction has priority over movement. A possible interaction decides which action
			// gets highlighted, even when a path exists.
			interactResult = _interaction.CanInteractWith(this.mouseOverUnit);
		}
		if (interactResult != null && interactResult.Possible) {
			var tool = _interaction.Tools.FindTool(unit, this.mouseOverUnit, this.unit.Resources, Units.Weapons.Tool.InteractionType.ANY);
			if (tool != null) {
				foundAction = actions.GetBestActionForType(tool.ActionCost);
			}
		}
		else if (pathingResult != null && pathingResult.Count > 0 && _movement.CanMove()) {
			foundAction = actions.GetBestActionForType(ActionType.Move);
		}

		if (foundAction != null) {
			this.unit.FireActionPossible();
			if (foundAction.IsReady()) {
				foundAction.Highlight();
			}
			else {
				this.unit.FireUnHighlightAllActions();
			}
		}
		else {
			this.unit.FireNoActionPossible();
		}
	}

	public override void ExecuteOrder(Order order) {
		base.ExecuteOrder(order);
		// This is counted before the unit's events fire, so that update() waits in the placeholder
		// state.
		_awaitingOrderReceived++;
		//	cannot know if the order was received if unit does not have visualisation.
		if (_visualisation != null)
			_awaitingOrderVisualized++;
	}

	/// <summary>
	/// Handles a mouse up event in response to an action command.
	/// </summary>
	/// <param name="button">Button.</param>
	public override void mouseUp(InputManager.MouseFunction button) {
		bool continueSelection = true;
		// Clicks are ignored while an issued order has not yet been acknowledged, so one click
		// cannot queue two orders.
		if (_awaitingOrderReceived == 0 && ((button & InputManager.MouseFunction.INTERACT) > 0)) {
			CanInteractResult interactResult = null;
			if (this.mouseOverUnit != null && _interaction != null) {
				interactResult = _interaction.CanInteractWith(this.mouseOverUnit);
			}
			if (interactResult != null && interactResult.Possible) {
				_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
				_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
				ExecuteOrder(new UnitInteractOrder(this.unit, this.mouseOverUnit));
				navLayerInvalid = true;
				continueSelection = false;
			}
			else if (pathingResult != null && pathingResult.Count > 0) {
				DestroyAllHighlights(HighlightSet.Behavior.Vanish);
				if (_movement.CanMove()) {
					ExecuteOrder(new MoveOrder(unit, pathingResult));
					// After a move onto an empty hex the selection ends. Over a unit the hex is
					// selected again.
					continueSelection = this.mouseOverUnit != null;
				}
			} else {
				// Reached on empty paths and on impossible interactions, so the player sees why
				// nothing happened.
				VisualizeFailedActionReason(interactResult, _validHexResult, unit, mouseOverUnit); 
			}
		}
		navLayerInvalid = true;
		if (continueSelection) {
			unit.FireUnHighlightAllActions();
			DestroyAllHighlights();
			map.SelectHex(this.mouseOverHex);
		}
	}

	private void VisualizeFailedActionReason(CanInteractResult interactResult, ValidHexResult moveResult, Unit unit, Unit mouseOverUnit) {
		// UNIT_NOT_MATCHING is not reported as an interaction failure. Control falls through to
		// the move explanation instead.
		if (interactResult != null && interactResult.Reason != CannotInteractReason.UNIT_NOT_MATCHING) {
			Logger.Log("interact failed: " + interactResult.Reason);
			_visualisation.FireFailedAction(interactResult.Reason);
		} else if (moveResult != null) {
			//	 move can fail because no tile is reachable
			//	 could also fail because the mouse is over a unit

			if (mouseOverUnit != null) {
				// Hovering a container that refuses the unit makes the generic move failure read
				// as the more specific loading reason.
				if (moveResult.Reason == InvalidHexReason.NotReachable || moveResult.Reason == InvalidHexReason.Occupied) {
					var container = mouseOverUnit.Modules.FindFirst<ContainerModule>();
					if (container != null) {
						var canLoad = container.CanLoad(unit);
						if (canLoad.Reason == CannotLoadReason.ContainerFull) {
							moveResult.Reason = GalsaNia.BW.Game.Core.Units.Modules.InvalidHexReason.ContainerIsFull;
						} else if (canLoad.Reason == CannotLoadReason.UnitNotMatching){
							moveResult.Reason = GalsaNia.BW.Game.Core.Units.Modules.InvalidHexReason.UnitTypeCannotBeLoaded;
						}			
					}
				}
			}
			_visualisation.FireFailedMove(moveResult.Reason);
		}
	}
		

	/// <summary>
	/// Clears this instance's targets.
	/// </summary>
	private void clearTargets() {
		if (_attackResults != null) {
			foreach (var m in _attackResults) {
				var tHp = m.Defender.Modules.FindFirst<HealthModule>();
				if (tHp != null) {
					tHp.PreviewAttackResult(null);
				}
			}
		}
		// The list is dropped only after each defender's preview was reset, so no stale previews
		// remain.
		_attackResults = null;
	}
	/// <summary>
	/// updates the current set of targets from the given hex.
	/// </summary>
	/// <param name='attackerPosition'>
	/// Attack hex to look at.
	/// </param>
	private void updateTargets(Hex attackerPosition) {
		clearTargets();
		_attackResults = unitManager.FindPossibleTargets(this.unit, attackerPosition);
		//	mark as targets
		if (_attackResults != null) {
			foreach (var m in _attackResults) {
				var tHp = m.Defender.Modules.FindFirst<HealthModule>();
				if (tHp != null) {
					tHp.PreviewAttackResult(m);
				}
			}
		}
	}

	/// <summary>
	/// Updates the input mode based on hex cursor over change or other events that need updating.
	/// </summary>
	protected override void update() {
		base.update();
		if (!mouseOverHex.HasValue) return;
		evaluateCanMove();

		//Input mode should stay in waiting mode until that info has been passed through to visualisation.
		if (_awaitingOrderReceived > 0 || (_awaitingOrderVisualized > 0 && !_canMove)) {
			DestroyAllHighlights(HighlightSet.Behavior.Shrink);
			_selectedUnitHighlight.Clear(HighlightSet.Behavior.Instant);
			_selectedUnitHighlight.Add(unit.Placement.Position, HighlightType.SELECTED_UNIT);
			return;
		}

		// This must run after evaluateCanMove so that the range display reflects the current
		// movement state.
		validateMoveCost();

		Hex moveHex = unit.Placement.Position;
		var targetHex = mouseOverHex.Value;
		// The path and failure reason are reset every update, so mouseUp only acts on what the
		// current hover produced.
		pathingResult = null;
		_validHexResult = null;
		_pathHighlight.ShowPath(null);
		//	path marker cleared.
		_selectedUnitHighlight.Clear(HighlightSet.Behavior.Instant);
		_selectedUnitHighlight.Add(moveHex, HighlightType.SELECTED_UNIT);
		_targetUnitHighlight.Clear(HighlightSet.Behavior.Instant);
		clearCombatPreview();

		//	look at the hex
		//	is there a unit?
		if (mouseOverUnit != null) {
			clearTargets();
			_pathHighlight.ShowPath(null);
			_threatHighlight.Clear(HighlightSet.Behavior.Instant);
			markThreats(moveHex);
			if (mouseOverUnit == unit) {
				_attackRangeHighlightSelf.ShowAttackRange(unit);
				_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
				updateTargets(moveHex);
			} else {
				//	is the selected unit able to attack the unit under the cursor?
				if (_interaction != null && _interaction.CanAttack(this.mouseOverUnit, true)) {
					_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
					_attackRangeHighlightSelf.ShowAttackRange(unit);
					_targetUnitHighlight.Add(targetHex, HighlightType.ATTACKABLE_MOUSE_OVER);
					previewCombat(mouseOverUnit);
				} else if (mouseOverUnit.IsEnemy(this.unit)) {
					//	no? -> render enemy attack range, if it's an enemy unit.
					_attackRangeHighlight.ShowAttackRange(mouseOverUnit);
					_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
				} else if (_canMove) {
					//	no/friendly unit? -> move to the pixel under the cursor.
					ValidHexResult reason;
					// FindPath's result is used without a null check; only .ToList() guards the
					// later Count tests.
					pathingResult = _movement.FindPath(targetHex, out reason).ToList();
					_validHexResult = reason;
					_pathHighlight.ShowPath(pathingResult);
					if (pathingResult != null && pathingResult.Count > 0) {
						// Attack range and targets are then previewed from the path's destination
						// rather than from the current position.
						moveHex = targetHex;
						_attackRangeHighlightSelf.ShowAttackRange(unit, moveHex);
					} else {
						_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
					}
				} else {
					_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
					_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
				}
			}
		} else {
			if (_canMove) {
				ValidHexResult reason;
				pathingResult = _movement.FindPath(targetHex, out reason).ToList();
				_validHexResult = reason;
				_pathHighlight.ShowPath(pathingResult);
			}

			if (pathingResult != null && pathingResult.Count > 0) {
				moveHex = targetHex;
				_attackRangeHighlightSelf.ShowAttackRange(unit, moveHex);
			} else {
				_attackRangeHighlightSelf.Clear(HighlightSet.Behavior.Instant);
			}
			_attackRangeHighlight.Clear(HighlightSet.Behavior.Instant);
			updateTargets(moveHex);
			markThreats(moveHex);
		}
	}

	private void clearCombatPreview() {
		var health = unit.Modules.FindFirst<HealthModule>();
		if (health != null) {
			health.PreviewAttackResult(null);
		}
		if (_previewTarget == null) return;
		health = _previewTarget.Modules.FindFirst<HealthModule>();
		if (health != null) {
			health.PreviewAttackResult(null);
		}
		_previewTarget = null;

	}

	/// <summary>
	/// Previews the combat.
	/// </summary>
	/// <param name="target">Target.</param>
	private void previewCombat(Unit target) {
		_previewTarget = target;

		var health = unit.Modules.FindFirst<HealthModule>();
		var interact = unit.Modules.FindFirst<InteractModule>();
		var tHealth = target.Modules.FindFirst<HealthModule>();
		var tInteract = target.Modules.FindFirst<InteractModule>();
		if (health != null && interact != null && tHealth != null && tInteract != null) {
			var result = new AttackResult(unit, health.Health, target);
			interact.EvalAttackResult(result);
			if (result.Possible) {
				tHealth.PreviewAttackResult(result);
				//	Defender become attacker
				float newHealth = System.Math.Max(0f, (tHealth.Hitpoints - result.DamageRange.Avg) / tHealth.MaxHitpoints);
				var counter = new AttackResult(target, newHealth, unit);
				tInteract.EvalAttackResult(counter);
				if (counter.Possible) {
					// A possible counterattack is shown on the attacker's own health bar.
					health.PreviewAttackResult(counter);
				} else {
					health.PreviewAttackResult(null);
				}
			} else {
				tHealth.PreviewAttackResult(null);
			}

		}

	}

	private void markThreats(Hex pos) {
		_threatHighlight.ShowThreats(
			unitManager.FindThreats(unit, pos)
		);
	}

	private void validateMoveCost() {
		// The reachable area is recomputed only after an order or a click has flagged it stale,
		// not on every mouse move.
		if (navLayerInvalid) {
			navLayerInvalid = false;
			if (_canMove) {
				_pathHighlight.ShowRange(_movement.FindReachableFields(), unit.Placement.Position);
			} else {
				_pathHighlight.Clear(HighlightSet.Behavior.Shrink);
				// With no movement the navigation data is also cleared, so no stale reachable area
				// remains.
				map.Navigation.Clear();
			}
		}
	}
}
}
