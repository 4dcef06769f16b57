using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.AI.Intel;
using Action = GalsaNia.BW.Game.Core.Units.Action;
using InteractionType = GalsaNia.BW.Game.Core.Units.Weapons.Tool.InteractionType;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// Per-unit view for the AI: wraps one unit's modules and answers what it can reach, attack and
	/// afford, using its squad's target list and the faction's threat map.
	/// </summary>
	public class UnitPerspective : AiPerspective
	{
		Unit _unit;
		MovementModule _movement;
		InteractModule _interact;
		ActionModule _actions;
		PlayerAgent _faction;
		HealthModule _health;
		ModeModule _mode;
		Squad _squad;
		List<Hex> _cachedMoveOptions = null;

		public UnitPerspective(GameInstance context, Unit unit, Squad squad, PlayerAgent faction) : base(context)
		{
			_unit = unit;
			_movement = _unit.Modules.FindFirst<MovementModule>();
			_interact = _unit.Modules.FindFirst<InteractModule>();
			_actions = _unit.Modules.FindFirst<ActionModule>();
			_health = _unit.Modules.FindFirst<HealthModule>();
			_mode = _unit.Modules.FindFirst<ModeModule>();
			_squad = squad;
			_faction = faction;
		}

		public Hex Position
		{
			get { return _unit.Placement.Position; }
		}

		public float Health
		{
			// A unit without a health module counts as fully healthy (1), so health-scaled damage
			// is not reduced for it.
			get { return _health == null ? 1 : _health.Health; }
		}

		public string Mode
		{
			get { return _mode == null ? "" : _mode.CurrentModeName; }
		}

		public Unit Unit
		{
			get { return _unit; }
		}

		public ValueZone ImmediateThreats
		{
			get
			{
				string acID = Unit.ArmorClass;
				return _faction.ImmediateThreat.ThreatAgainst(acID);
			}
		}

		/// <summary>
		/// Threat on the hex divided by this unit's max hitpoints, e.g. 30 threat against 120 max
		/// HP gives 0.25. Units without a health module always get 0.
		/// </summary>
		public float GetNormalizedThreat(Hex hex)
		{
			if (_health != null)
			{
				float threat = _faction.ImmediateThreat.SampleThreat(hex, Unit.ArmorClass);
				return threat / _health.MaxHitpoints;
			}
			return 0;
		}

		public Squad Squad
		{
			get { return _squad; }
			set
			{
				_squad = value;
				// Keeps the unit's own squad name in step with the squad; clearing the squad
				// leaves an empty name rather than null.
				_unit.SquadName = value == null ? string.Empty : value.Name;
			}
		}

		public TargetAcquisition SquadTargets
		{
			// These squad properties need a squad to be set; there is no null check here.
			get { return _squad.Targets; }
		}

		public ValueZone SquadDistribution
		{
			get { return _squad.Distribution; }
		}

		public ValueZone OperationArea
		{
			get { return _squad.OperationArea; }
		}

		public IEnumerable<Action> AvailableActions
		{
			get { return _actions.AvailableActions; }
		}

		/// <summary>
		/// Returns a sequence of components of this unit which can be applied
		/// to the target hex.
		/// </summary>
		/// <param name="referencePos">
		/// The hex to use as the origin for all range calculations.
		/// </param>
		/// <param name="flags">
		/// The sum of one or more InteractFlags.
		/// </param>
		/// <param name="verifyActionCostPayable">
		/// Determines whether the existance of a tool component shall already
		/// imply that the associated action can actually be performed
		/// by this unit (based on the player's state, i.e. the number
		/// of available actions etc.). On a purely visual basis, set this
		/// to false in order to always show all possibilities, regardless
		/// of whether the player actually has enough actions left. Set
		/// this to true to display options which the player can really
		/// act on right away.
		/// </param>
		/// <returns>An enumerable sequence of InteractOptions.</returns>
		public IEnumerable<InteractOption> GetInteractOptions(
			Hex referencePos,
			InteractionType flags,
			bool verifyActionCostPayable)
		{
			// Yields nothing when the unit has no tools. Each tool is tested against every unit
			// found inside its range, shifted to referencePos.
			if (_interact.Tools != null)
				foreach (var toolComp in _interact.Tools.GetActiveToolOfType<Tool>(flags))
				{
					// Skips the whole tool, not just one target, when its action cost cannot be
					// paid right now.
					if (verifyActionCostPayable && !_actions.HasAction(toolComp.ActionCost))
						continue;
					foreach (var toHex in
						toolComp.GetRange(_unit)
						.RelativeTo(referencePos))
					{
						var unit = this.Game.Map.Units[toHex];
						if (unit != null && toolComp.CanGenerallyBeUsedOn(
							_unit, unit, _unit.Resources))
							yield return new InteractOption(unit, toolComp);
					}
				}
		}

		public IEnumerable<AttackOption> GetAttackOptions(Hex referencePos,
			bool verifyActionCostPayable)
		{
			// Only enemies already listed as squad targets qualify, so targets must be acquired
			// before this is called.
			foreach (var io in GetInteractOptions(
				referencePos, InteractionType.ATTACK, verifyActionCostPayable))
				if (SquadTargets.IsTarget(io.Target)
				    && io.Device is Weapon) // weapon attacks only
				{
					var ao = new AttackOption();
					ao.Target = io.Target;
					ao.Dealt = CalculateAttackResult(
						io.Target, io.Device as Weapon);
					// Taken is only worked out when the weapon allows an opportunity attack;
					// otherwise it keeps the AttackOption default.
					if (io.Device.AllowsOpportunityAttack)
						ao.Taken = CalculateCounterAttackResult(
							referencePos, ao.Dealt.Damage, io.Target);
					// Runs after Dealt and Taken are set, so a weapon's special effect overrides
					// the computed IsFatal flags.
					ApplyWeaponEffects(io.Device as Weapon, ao);
					yield return ao;
				}
		}

		/// <summary>
		/// Update squad environment forecast before calling this method to get
		/// valid results. This only evaluates damage values, thus it's still
		/// preliminary - see the unit's InteractModule for further evaluation
		/// once the code for tools/weapons has been re-designed.
		/// </summary>
		/// <param name="referencePos">origin, for range calculation</param>
		/// <param name="verifyActionCostPayable">
		/// Determines whether the existance of a tool component shall already
		/// imply that the associated action can actually be performed
		/// by this unit (based on the player's state, i.e. the number
		/// of available actions etc.). On a purely visual basis, set this
		/// to false in order to always show all possibilities, regardless
		/// of whether the player actually has enough actions left. Set
		/// this to true to display options which the player can really
		/// act on right away.
		/// </param>
		/// <returns>An enumerable sequence of attack options</returns>
		public IEnumerable<AttackOption> GetAttackOptionsByForecast(
			Hex referencePos, bool verifyActionCostPayable)
		{
			// Without a forecast this yields nothing at all; it does not fall back to
			// GetAttackOptions.
			if (SquadTargets.IsAdjustedByForecast)
			{
				foreach (var io in GetInteractOptions(
					referencePos, InteractionType.ATTACK, verifyActionCostPayable))
					if (SquadTargets.IsTarget(io.Target)
					    && SquadTargets.IsAttackRequired(io.Target)
					    && io.Device is Weapon) // weapon attacks only
					{
						var ao = new AttackOption();
						ao.Target = io.Target;
						ao.Dealt = CalculateAttackResultByForecast(
							io.Target, io.Device as Weapon);
						if (io.Device.AllowsOpportunityAttack)
							ao.Taken = CalculateCounterAttackResultByForecast(
								referencePos, ao.Dealt.Damage, io.Target);
						ApplyWeaponEffects(io.Device as Weapon, ao);
						yield return ao;
					}
			}
		}

		private void ApplyWeaponEffects(Weapon weapon, AttackOption ao)
		{
			// A takeover removes the opponent just as a kill would, so it is rated as fatal
			// whatever the damage.
			if (weapon.EffectOnOpponent == "takeover")
				ao.Dealt.IsFatal = true; // zero or negative hitpoints...
			// Weapons that remove or destroy their user are marked as fatal to the attacker.
			if (weapon.EffectOnSelf == "remove"
			    || weapon.EffectOnSelf == "destruction")
				ao.Taken.IsFatal = true;
		}

		private AttackResult CalculateAttackResult(Unit target, Weapon weapon)
		{
			AttackResult ar = new AttackResult();
			var rawDR = weapon.GetDamageRangeAgainstAC(target.ArmorClass, _unit);
			// Damage scales with this unit's own current health; this needs a health module,
			// unlike the Health property.
			var dm = new DamageMod(_unit, _health.Health, target);
			ar.Damage = dm.Modify(rawDR);
			var hm = target.Modules.FindFirst<HealthModule>();
			// Only fatal when even the lowest roll is above the target's hitpoints, e.g. min 10
			// against 10 HP is not fatal.
			ar.IsFatal = ar.Damage.Min > hm.Hitpoints;
			ar.Rating = CalculateDamageRating(target, ar.Damage);
			return ar;
		}

		private AttackResult CalculateAttackResultByForecast(Unit target,
			Weapon weapon)
		{
			AttackResult ar = new AttackResult();
			var rawDR = weapon.GetDamageRangeAgainstAC(target.ArmorClass, _unit);
			var dm = new DamageMod(_unit, _health.Health, target);
			ar.Damage = dm.Modify(rawDR);
			var hm = target.Modules.FindFirst<HealthModule>();

			var details = SquadTargets.GetDetails(target);
			// Uses the most hitpoints the target can still have after the squad's planned attacks;
			// without forecast data, its current hitpoints.
			var postForecastHealth = details != null ? details.MaxRemainingHitpoints : hm.Hitpoints;
			ar.IsFatal = ar.Damage.Min > postForecastHealth;
			ar.Rating = CalculateDamageRating(target, ar.Damage);
			return ar;
		}

		public float CalculateDamageRating(Unit target, Weapon.DamageRange damage)
		{
			float threat = SquadTargets.IsTarget(target) ?
				SquadTargets.GetTacticalValueOfTarget(target) :
				target.Properties.Get("threat");
			var hm = target.Modules.FindFirst<HealthModule>();
			// Average damage as a share of max hitpoints, times the target's value, e.g. 40 avg on
			// 200 max HP with threat 5 gives 1.0.
			return damage.Avg / hm.MaxHitpoints * threat;
		}

		private AttackResult CalculateCounterAttackResult(
			Hex attackerPos, Weapon.DamageRange attackerDamage,
			Unit counterAttacker)
		{
			var result = new AttackResult();
			var im = counterAttacker.Modules.FindFirst<InteractModule>();
			// No counter-attack is possible once the target has used up its shootbacks.
			if (im.CurrentShootbacks > 0)
			{
				var hm = counterAttacker.Modules.FindFirst<HealthModule>();
				// Assumes our average hit lands first; a target expected to die cannot strike
				// back.
				var remainingHP = hm.Hitpoints - attackerDamage.Avg;
				if (remainingHP > 0)
				{
					var counterWeapon = im.Tools.FindTool(
						counterAttacker,
						counterAttacker.Placement.Position,
						_unit,
						attackerPos,
						counterAttacker.Resources,
						InteractionType.ATTACK) as Weapon;
					if (counterWeapon != null)
					{
						// The counter attacker's strength is scaled by the health it keeps after
						// our hit, e.g. 60 of 100 HP left gives 0.6.
						var counterHealth = Math.Max(0,
							remainingHP / hm.MaxHitpoints);
						result = CreateCounterAttackResult(
							counterAttacker, counterHealth, counterWeapon);
					}
				}
			}
			return result;
		}

		private AttackResult CalculateCounterAttackResultByForecast(
			Hex attackerPos, Weapon.DamageRange attackerDamage,
			Unit counterAttacker)
		{
			var hm = counterAttacker.Modules.FindFirst<HealthModule>();
			var remainingHP = 0f;
			var im = counterAttacker.Modules.FindFirst<InteractModule>();

			var enemyDetails = SquadTargets.GetDetails(counterAttacker);
			if (enemyDetails != null)
			{
				// Forecast data wins over the unit's live state, since earlier squad attacks may
				// already have used its shootbacks and hitpoints.
				if (enemyDetails.RemainingShootbacks == 0)
					return new AttackResult();
				remainingHP =
					enemyDetails.MaxRemainingHitpoints
					- attackerDamage.Avg;
			}
			else
			{
				if (im.CurrentShootbacks <= 0)
					return new AttackResult();
				remainingHP = hm.Hitpoints - attackerDamage.Avg;
			}
			
			if (remainingHP <= 0)
				return new AttackResult();
				
			var counterWeapon = im.Tools.FindTool(
				counterAttacker,
				counterAttacker.Placement.Position,
				_unit,
				attackerPos,
				counterAttacker.Resources,
				InteractionType.ATTACK) as Weapon;
				
			if (counterWeapon == null)
				return new AttackResult();
				
			var counterHealth = Math.Max(0, remainingHP / hm.MaxHitpoints);
			return CreateCounterAttackResult(
				counterAttacker, counterHealth, counterWeapon);
		}
		
		private AttackResult CreateCounterAttackResult(
			Unit counterAttacker, float counterAttackerHealth, Weapon weapon)
		{
			var result = new AttackResult();
			var dm = new DamageMod(counterAttacker, counterAttackerHealth, _unit);
			// Assumes a full frontal counter attack, so the result is the worst case for this
			// unit.
			dm.BlockModifier = 1; // Assume full frontal counter attack
			var raw = weapon.GetDamageRangeAgainstAC(_unit.ArmorClass, counterAttacker);
			result.Damage = dm.Modify(raw);
			result.IsFatal = result.Damage.Min > _health.Hitpoints;
			result.Rating = CalculateDamageRating(_unit, result.Damage);
			return result;
		}

        public Order MoveTo(Hex targetPos)
        {
			var path = _movement.FindPath(targetPos).ToList();
			return new MoveOrder(_unit, path);
        }

		public Order InteractWith(Unit targetUnit)
		{
			return new UnitInteractOrder(_unit, targetUnit);
		}

		public Order SelfInteract()
		{
			return new UnitInteractOrder(_unit, _unit);
		}

		public bool CanSelfInteract()
		{
			if (_interact == null)
				return false;
			return _interact.CanInteractWith(_unit).Possible;
		}

		public IEnumerable<Hex> MoveOptions
		{
			get
			{
				// Cached until ClearCache is called; call it after this unit moves or the board
				// changes.
				if (_cachedMoveOptions != null)
					return _cachedMoveOptions;
				if (_movement == null || !_movement.CanMove())
					return Enumerable.Empty<Hex>();
				_cachedMoveOptions = _movement.FindReachableFields().ToList();
				return _cachedMoveOptions;
			}
		}

		public IEnumerable<Boon> ReachableBoons
		{
			get {
				return from boon in SquadTargets.Boons
					where boon.IsUsableBy(_unit) && MoveOptions.Contains(boon.Position)
					select boon;
			}
		}

		public bool VerifyActionsAvailable(params ActionType[] _requiredActions)
		{
			// Each required action uses up one matching action, or a Joker if none matches, so two
			// needs of the same type need two actions.
			var actions = (_actions != null
				? _actions.AvailableActions.ToList()
				: new List<Action>()); // no action module => no actions :)
			foreach (var atype in _requiredActions)
			{
				var action = actions.Find((a) => a.Type == atype);
				// if explicit type is not present, try to find a joker...
				if (action == null)
					action = actions.Find((a) => a.Type == ActionType.Joker);
				// if you still don't have one, you're out ;)
				if (action != null)
					actions.Remove(action); // reserve
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Discards internal caches (especially MoveOptions) to ensure
		/// their being actually current for future queries.
		/// </summary>
		public void ClearCache()
		{
			_cachedMoveOptions = null;
		}
	}
}
