/*
 * Decides which units get an AI behavior tree, and builds that tree from the unit's name.
 * HasKnownBehavior filters units by map placement, tags and modules. CreateBehavior builds five
 * Weights sets from fixed numbers, lets the squad's properties adjust them through
 * ApplyPropsToWeights, and then picks a tree layout by matching the unit name. Any name not listed
 * falls back to a default layout. Each tree is a nested Selector of activities wrapped in
 * condition nodes, and the same Weights instance is handed to several nodes within one tree.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.AI.Behavior.Activities;
using GalsaNia.BW.Game.Core.AI.Behavior.Conditions;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.AI.Behavior;

using Selector = GalsaNia.BW.Game.Core.AI.Behavior.SelectorNode;
using Weights = GalsaNia.BW.Game.Core.AI.Intel.FieldScore.Weights;

namespace GalsaNia.BW.Game.Core.AI {
	/// <summary>
	/// Static helpers only; the squad and the unit perspective are passed into each call, so the
	/// class holds no per-unit state.
	/// </summary>
	internal class BehaviorFactory {
		/// <summary>
		/// Keys looked up in the squad's property dictionary; a key that is absent leaves the
		/// matching weight fields as the initializers set them.
		/// </summary>
		private static string OPERATION_AREA_TOLERANCE = "op_area_tolerance";
		private static string SQUAD_SCATTER_TOLERANCE = "squad_scatter_tolerance";
		private static string THREAT_MOD = "avoid_threat";
		private static string DAMAGE_DEALT_MOD = "seek_damage_dealt";
		private static string DAMAGE_TAKEN_MOD = "avoid_damage_taken";
		private static string DISTANCE_MOD = "avoid_long_distances";

		/// <summary>
		/// Returns true only for a placed unit that is the "gunturret" exception, or that is
		/// neither a building nor a facility and has both a MovementModule and an ActionModule.
		/// </summary>
		public static bool HasKnownBehavior(Unit unit) {
			// Checked first, so a "gunturret" that is not on the map also returns false.
			if(!unit.Placement.IsOnMap) {
				return false;
			}

			// Skips the tag and module checks, so a gunturret passes even without movement or
			// action modules; CreateBehavior has no gunturret branch, so it gets the default tree.
			if(unit.Name == "gunturret") { //Special exception
				return true;
			}

			// Either tag, or a missing module of either kind, rules the unit out.
			if(unit.Tags.Has("building") || unit.Tags.Has("facility") || unit.Modules.FindFirst<MovementModule>() == null || unit.Modules.FindFirst<ActionModule>() == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a fresh tree per call; the squad supplies both the property overrides for the
		/// weights and the mission that the SquadMissionRequirement nodes test.
		/// </summary>
		public static IBehaviorTreeNode CreateBehavior(UnitPerspective unitPerspective, Squad squad) {
			// Passed to ApplyPropsToWeights, which calls ContainsKey on it, so a null property set
			// would throw there.
			var squadProps = squad.Properties;
			// Matched by exact string comparison below, so a name differing in case or spelling
			// drops through to the default tree.
			string unitName = unitPerspective.Unit.Name;
			// Used for searching and attacking. Threat at -2.0 outweighs damageDealt at 0.5 by
			// four to one, so a spot with one unit more threat needs four units more damage dealt
			// to break even.
			Weights avoidSearchWeights = new Weights {
				threat = -2.0f,
				squadDistance = -0.125f,
				damageDealt = 0.5f,
				damageTaken = -0.5f
			};
			// Each set is adjusted right after its initializer, so the squad's tolerances apply to
			// all five sets alike.
			ApplyPropsToWeights(avoidSearchWeights, squadProps);

			// For general retreats: the heaviest threat weight here (-3.0), plus small costs for
			// operation-area distance, squad distance and move distance, offset by tacticalValue.
			Weights avoidRetreatWeights = new Weights {
				threat = -3.0f,
				operationAreaDistance = -0.4f,
				squadDistance = -0.25f,
				moveDistance = -0.05f,
				tacticalValue = 1
			};
			ApplyPropsToWeights(avoidRetreatWeights, squadProps);

			// For retreats while the squad patrols a path: operationAreaDistance at -2.0 is twice
			// the threat weight, which favours staying near the operation area over avoiding
			// threat.
			Weights safeRetreatWeights = new Weights {
				threat = -1.0f,
				operationAreaDistance = -2.0f,
				squadDistance = -0.5f,
				tacticalValue = 1
			};
			ApplyPropsToWeights(safeRetreatWeights, squadProps);

			// Used by the tanks: threat drops to -1.0 and damageTaken to -0.25, half of
			// avoidSearchWeights' -2.0 and -0.5, so tanks accept more risk when closing on
			// targets.
			Weights seekSafeDamageWeights = new Weights {
				threat = -1.0f,
				squadDistance = -0.25f,
				damageDealt = 0.5f,
				damageTaken = -0.25f,
				tacticalValue = 1
			};
			ApplyPropsToWeights(seekSafeDamageWeights, squadProps);

			// Used only by the hacker; threat, damageDealt and damageTaken are zeroed, so
			// KillBonus and squadDistance are the only nonzero terms set here.
			Weights supportingWeights = new Weights {
				threat = 0.0f,
				squadDistance = -0.125f,
				damageDealt = 0.0f,
				damageTaken = 0.0f,
				KillBonus = 1.0f
			};
			ApplyPropsToWeights(supportingWeights, squadProps);

			// The buggy's top level lists its nodes in order: a gated attack, a move-to-attack
			// that needs both Attack and Move actions, a nested attack-or-heal choice, a patrol
			// retreat and a plain retreat.
			if(unitName == "buggy") {
				// The nested Selector's heal branch runs its condition only below 0.33 health, so
				// a unit at 0.3 qualifies and one at 0.33 does not.
				return new Selector (
					Selector.SelectionMethod.Rating,
					new RatingThreshold (0.5f, 
						new AttackActivity (unitPerspective, avoidSearchWeights) // We can see an enemy, so maybe attack them if it's safe
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move }, 
						new MoveToAttackActivity (unitPerspective, avoidSearchWeights) // See an enemy? Go after them, unless we're low
					),
					new Selector(
						Selector.SelectionMethod.Rating,
						new AttackActivity (unitPerspective, avoidSearchWeights), 
						new LambdaConditionNode (unitPerspective,
			                                 u => u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
				);
			} else if(unitName == "artillery") {
				// Artillery branches on Mode: "undeployed" and "deployed" each get their own
				// sub-tree, and any other mode string matches neither condition.
				return new Selector (
					Selector.SelectionMethod.FirstValid,
					new LambdaConditionNode (unitPerspective,
						u => u.Mode == "undeployed",
						new Selector (
							Selector.SelectionMethod.FirstValid, 
							new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
								new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights)
							),
							new RatingThreshold (0.05f, 
								new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights)
							),
							new LambdaConditionNode(unitPerspective, u => u.Squad.SquadPosition.Distance(u.Position) <= 3,
								new SelfInteractActivity (unitPerspective)
							)
						)
					),
					new LambdaConditionNode (unitPerspective,
						u => u.Mode == "deployed",
						new Selector (
							Selector.SelectionMethod.FirstValid, 
							new AttackActivity (unitPerspective, avoidSearchWeights),
							new LambdaConditionNode(unitPerspective, u => u.Squad.SquadPosition.Distance(u.Position) >= 5,
								new SelfInteractActivity (unitPerspective)
							)
						)
					)
				);
			} else if(unitName == "lighttank" || unitName == "heavytank") {
				// Tanks try attack, then move-to-attack, then heal inside one FirstValid group,
				// all but the heal using seekSafeDamageWeights. Supporting a squad mate sits
				// behind a 0.1 rating threshold, above the 0.05 used for the final retreat.
				return new Selector (
					Selector.SelectionMethod.Rating,
					new Selector (
						Selector.SelectionMethod.FirstValid, 
						new AttackActivity (unitPerspective, seekSafeDamageWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move },
							new MoveToAttackActivity (unitPerspective, seekSafeDamageWeights)
						),
						new LambdaConditionNode (unitPerspective,
						                         u => u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new RatingThreshold (0.1f,
						new MoveToSupportActivity (unitPerspective, avoidSearchWeights) // Go support some other unit in the squad
					),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new MoveToAttackActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, seekSafeDamageWeights), // Assemble at a safe spot
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					)
				);
			} else if(unitName == "submarine" || unitName == "sniper") {
				// Submarine and sniper share a tree. The self-interact branch needs Joker and Move
				// actions and a "normal" mode.
				return new Selector (
					Selector.SelectionMethod.Rating,
					new Selector (
						Selector.SelectionMethod.FirstValid,
						new AttackActivity (unitPerspective, avoidSearchWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move },
							new MoveToAttackActivity (unitPerspective, avoidSearchWeights)
						),
						new LambdaConditionNode (unitPerspective,
							                     u => u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Joker, ActionType.Move }, 
						new LambdaConditionNode (unitPerspective,
							u => u.Mode == "normal",
							new SelfInteractActivity (unitPerspective) // Hide
						)
					),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					)
				);
			} else if(unitName == "assaultinfantry" || unitName == "gunnerinfantry" || unitName == "infantrybot") {
				// The three infantry types add ConquerActivity and MoveToSupportActivity, both
				// ungated, between the combat group and the retreat options. A self-interact runs
				// while the mode is "normal".
				return new Selector (
						Selector.SelectionMethod.Rating,
						new Selector (
						Selector.SelectionMethod.FirstValid,
						new AttackActivity (unitPerspective, avoidSearchWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move },
							new MoveToAttackActivity (unitPerspective, avoidSearchWeights)
						),
						new LambdaConditionNode (unitPerspective,
							u =>  u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new ConquerActivity (unitPerspective, avoidRetreatWeights),
					new MoveToSupportActivity (unitPerspective, avoidRetreatWeights),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Move, ActionType.Move }, 
						new RatingThreshold (0.05f, 
							new MoveActivity (unitPerspective, UnitActivity.Priorities.SupportAttack, avoidRetreatWeights) // Move in a safer spot between squad mates
						)
					),
					new LambdaConditionNode (unitPerspective,
						u => u.Mode == "normal",
						new SelfInteractActivity (unitPerspective) // Hide inside
					)
				);
			} else if(unitName == "technician") {
				// Same layout as the infantry tree, except that MoveToSupportActivity is left out.
				return new Selector (
						Selector.SelectionMethod.Rating,
						new Selector (
						Selector.SelectionMethod.FirstValid,
						new AttackActivity (unitPerspective, avoidSearchWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move },
							new MoveToAttackActivity (unitPerspective, avoidSearchWeights)
						),
						new LambdaConditionNode (unitPerspective,
							u =>  u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new ConquerActivity (unitPerspective, avoidRetreatWeights),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Move, ActionType.Move }, 
						new RatingThreshold (0.05f, 
							new MoveActivity (unitPerspective, UnitActivity.Priorities.SupportAttack, avoidRetreatWeights) // Move in a safer spot between squad mates
						)
					),
					new LambdaConditionNode (unitPerspective,
						u => u.Mode == "normal",
						new SelfInteractActivity (unitPerspective) // Hide inside
					)
				);
			} else if(unitName == "hacker") {
				// The combat group uses supportingWeights and has no heal branch; the later nodes
				// match the technician layout after ConquerActivity.
				return new Selector (
						Selector.SelectionMethod.Rating,
						new Selector (
						Selector.SelectionMethod.FirstValid,
						new AttackActivity (unitPerspective, supportingWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move }, 
							new MoveToAttackActivity (unitPerspective, supportingWeights)
						)
					),
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Move, ActionType.Move }, 
						new RatingThreshold (0.05f, 
							new MoveActivity (unitPerspective, UnitActivity.Priorities.SupportAttack, avoidRetreatWeights) // Move in a safer spot between squad mates
						)
					),
					new LambdaConditionNode (unitPerspective,
						u => u.Mode == "normal",
						new SelfInteractActivity (unitPerspective) // Hide inside
					)
				);
			} else {
				// Fallback for every name not matched above, including "gunturret". The support
				// move here is ungated, and the final retreat sits behind a 0.05 threshold.
				return new Selector (
					Selector.SelectionMethod.Rating,
					new Selector (
						Selector.SelectionMethod.FirstValid, 
						new AttackActivity (unitPerspective, avoidSearchWeights),
						new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Attack, ActionType.Move },
							new MoveToAttackActivity (unitPerspective, avoidSearchWeights)
						),
						new LambdaConditionNode (unitPerspective,
							u =>  u.Health < 0.33f,
							new CollectBoonActivity (unitPerspective, avoidSearchWeights, typeof(HealBoon)) // Go heal when we're closer to dead
						)
					),
					new MoveToSupportActivity (unitPerspective, avoidRetreatWeights), // Go follow some other unit in the squad
					new SquadMissionRequirement (squad, Squad.SquadMission.PatrolPath,
						new MoveActivity(unitPerspective, UnitActivity.Priorities.RetreatToSafety, safeRetreatWeights) // Our squad is patrolling and we're done, go to safety
					),
					new UnitActionRequirement (unitPerspective, new ActionType[] { ActionType.Move, ActionType.Move }, 
						new RatingThreshold (0.05f, 
							new MoveActivity (unitPerspective, UnitActivity.Priorities.SupportAttack, avoidRetreatWeights) // Move in a safer spot between squad mates
						)
					),
					new RatingThreshold (0.05f, 
						new MoveActivity (unitPerspective, UnitActivity.Priorities.RetreatToSafety, avoidRetreatWeights) // Assemble at a safe spot
					)
				);
			}
		}

		/// <summary>
		/// Overrides only the MinRange and Baseline of OperationAreaDistance and SquadDistance.
		/// With "op_area_tolerance" set to 4, for example, OperationAreaDistance.MinRange and
		/// OperationAreaDistance.Baseline both become 4, and the other fields are left as they
		/// were.
		/// </summary>
		private static void ApplyPropsToWeights(Weights weights, IDictionary<string, float> props) {
			// ContainsKey guards the indexer, which would throw on a missing key.
			if(props.ContainsKey(OPERATION_AREA_TOLERANCE)) {
				var opAreaTolerance = props [OPERATION_AREA_TOLERANCE];
				// MinRange and Baseline receive the same value, so one property sets both.
				weights.OperationAreaDistance.MinRange = opAreaTolerance;
				weights.OperationAreaDistance.Baseline = opAreaTolerance;
			}
			// Independent of the first check, so a squad may set either tolerance, both or
			// neither.
			if(props.ContainsKey(SQUAD_SCATTER_TOLERANCE)) {
				var squadScatterTolerance = props [SQUAD_SCATTER_TOLERANCE];
				weights.SquadDistance.MinRange = squadScatterTolerance;
				weights.SquadDistance.Baseline = squadScatterTolerance;
			}
		}
	}
}
