/*
 * Picks a hex next to squad targets that need support. Each candidate is scored by its field value
 * plus a bonus for each such target it touches. Plan gathers the move options plus the current
 * position. For every adjacent supported target it adds the base field score once and a
 * damage-based bonus, then takes the highest total. The inherited Priority and Act use the result.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    /// <summary>
    /// Moves the unit next to squad targets that need support in an attack
    /// </summary>
    internal class MoveToSupportActivity : MoveActivity
    {
        public MoveToSupportActivity(UnitPerspective p, FieldScore.Weights weights)
            : base(p, Priorities.SupportAttack, weights)
        {
            _fieldScore.UseForecast = true;
        }

        public override void Plan()
        {
            _rating = 0f;

            // Combat is left out of field scoring when VerifyActionsAvailable reports false for
            // attack and move.
            _fieldScore.IgnoreCombat = !Actor.VerifyActionsAvailable(ActionType.Attack, ActionType.Move);
            List<Hex> possibles = Actor.MoveOptions.ToList();
            possibles.Add(Actor.Position);

            Dictionary<Hex, float> values = new Dictionary<Hex, float>();

            foreach (Unit target in Actor.SquadTargets.Targets)
            {
                if (Actor.SquadTargets.IsSupportRequired(target))
                {

                    Weapon.DamageRange incomingDamage = Actor.SquadTargets.GetDetails(target).IncomingDamage;
                    Hex targetLocation = target.Placement.Position;
                    foreach (Hex option in possibles.Intersect(targetLocation.Neighbours))
                    {
                        float supportRating =
                            0.2f * _fieldScore.ScoreWeights.DamageDealt.Modify(Actor
                                                                             .CalculateDamageRating(target,
                                                                                                    incomingDamage));

                        // The base field score is added only the first time a hex is seen. A hex
                        // next to two supported targets therefore gets one field score and two
                        // bonuses.
                        if (!values.ContainsKey(option))
                        {
                            values[option] = _fieldScore.Evaluate(option);
                            values[option] += supportRating;
                        }
                        else values[option] += supportRating;
                    }
                }
            }

            if (values.Count > 0)
            {
                _bestMoveOption = values.OrderByDescending(kv => kv.Value).First().Key;
                _rating = values[_bestMoveOption];
                // The rating is the gain over staying only if the current position was itself
                // scored; a best total of 8 against a current 5 gives 3.
                if (values.ContainsKey(Actor.Position))
                    _rating -= values[Actor.Position];
            }
        }
    }
}
