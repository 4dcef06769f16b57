using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    /// <summary>
    /// Field score is the class that is used to describe a weighted property evaluator
    /// object.
    /// </summary>
    public class FieldScore
    {
        /// <summary>
        /// Passed with the distance-map lookups in Evaluate. A Transform's MaxRange bounds how far
        /// this value can move the score.
        /// </summary>
        public const float CRAZY_HIGH_VALUE = 1000f;
        public const float CRAZY_LOW_VALUE = -1000f;

        private UnitPerspective _subject;
        private Weights _weights;

        /// <summary>
        /// Whether or not to consider that the character usually cannot afford the 
        /// actions. 
        /// </summary>
        public bool VerifyAttackActionPayable;

        /// <summary>
        /// Whether or not to consider squad target prioritization, which will evaluate offensive plays
        /// based on their coincidence with targets with high tactical value.
        /// </summary>
        public bool UseForecast;

        /// <summary>
        /// Whether or not to consider offensive operators of the character to influence the score.
        /// </summary>
        public bool IgnoreCombat;

        public Weights ScoreWeights { get { return _weights; }}

        /// <summary>
        /// Weights is stored by reference, so later changes to it change this scorer too.
        /// </summary>
        public FieldScore(UnitPerspective subject, Weights weights)
        {
            _subject = subject;
            _weights = weights;
        }

        /// <summary>
        /// Gets the best attack for this hex (and a given action of the unit).
        /// </summary>
        /// <param name="hex"> The tile from which position to perform the score</param>        
        /// <returns>
        /// The attack option which gives the best return in this field.
        /// </returns>
        public AttackOption BestAttackOption(Hex hex)
        {
            List<AttackOption> allValidOptions;
            // With forecast on, the first option whose target is a squad priority target is
            // returned outright, and the damage score is skipped.
            if (UseForecast)
            {
                allValidOptions = _subject.GetAttackOptionsByForecast(hex,VerifyAttackActionPayable).ToList();
                var bestPrioAttack = allValidOptions.FirstOrDefault(ao => _subject.SquadTargets.IsPriorityTarget(_subject.Unit, ao.Target));
                if (bestPrioAttack != null)
                {
                    return bestPrioAttack;
                }
            }
            else
            {
                allValidOptions = _subject.GetAttackOptions(hex, VerifyAttackActionPayable).ToList();                
            }

            // With no options the result is null, and Evaluate then adds no combat term.
            if (allValidOptions.Count == 0)
            {
                return null;
            }

            // OrderByDescending is a stable sort, so among equal scores the earliest option wins.
            return
                allValidOptions.OrderByDescending(ao => GetAttackOptionsScore(ao)).FirstOrDefault();
        }

        private float GetAttackOptionsScore(AttackOption ao)
        {
            float damDealt = _weights.DamageDealt.Modify(ao.Dealt.Rating);
            float damTaken = _weights.DamageTaken.Modify(ao.Taken.Rating);
            // If DamageTaken has a negative scale, the divisor grows with damage taken. For
            // example, dealt 0.8 and taken -0.5 give 0.8 / 1.5 ≈ 0.53.
            float value = damDealt / ((-damTaken) + 1); //the higher the damage dealt and the less it's reciprocated the better.
            //Make sure that the units prioritize finishing a unit        
            if (ao.Dealt.IsFatal && _weights.KillBonus > 0)
            {
                var tgtTacticalValue = _subject.SquadTargets.GetTacticalValueOfTarget(ao.Target);
                value += _weights.KillBonus*tgtTacticalValue;
            }
            return value;
        }

        /// <summary>
        /// Evaluates the weight of chosing a hex coordinate to stand at.
        /// </summary>
        /// <param name="hex">The hex being evaluated.</param>
        /// <returns>A weight given by multiplying all the properties with their traits.</returns>
        public float Evaluate(Hex hex)
        {
            AttackOption attack = null;
            return Evaluate(hex, out attack);
        }

        public float Evaluate(Hex hex, out AttackOption validAttackOption)
        {
            float result = 0f;
            validAttackOption = null;

            // A zero scale makes a term add nothing, so its lookup is skipped entirely.
            if (_weights.Threat.Scale != 0f)
            {
                result += _weights.Threat.Modify(_subject.GetNormalizedThreat(hex));
            }

            // Empty maps add no term at all, rather than the fallback value.
            if (_weights.OperationAreaDistance.Scale != 0f && !_subject.OperationArea.Empty)
            {
                result += _weights.OperationAreaDistance.Modify(_subject.OperationArea.GetValue(hex, CRAZY_HIGH_VALUE));
            }

            if (_weights.SquadDistance.Scale != 0f && !_subject.SquadDistribution.Empty)
            {
                result += _weights.SquadDistance.Modify(_subject.SquadDistribution.GetValue(hex, CRAZY_HIGH_VALUE));
            }

            if (!IgnoreCombat)
            {
                // The attack search runs only if some combat weight is nonzero. Otherwise
                // validAttackOption stays null.
                if (_weights.DamageDealt.Scale != 0f || _weights.DamageTaken.Scale != 0f || _weights.KillBonus != 0)
                {
                    validAttackOption = BestAttackOption(hex);
                    if (validAttackOption != null)
                    {
                        result += GetAttackOptionsScore(validAttackOption);
                    }
                }
            }

            if (_weights.MoveDistance.Scale != 0f)
            {
                // Distance is counted from the unit's current position, so a negative scale makes
                // far fields score lower.
                result += _weights.MoveDistance.Modify(_subject.Position.Distance(hex));
            }

            if (_weights.TacticalValue.Scale != 0f)
            {
                result += _weights.TacticalValue.Modify(_subject.SquadTargets.GetTacticalValue(hex));
            }

            return result;
        }

        /// <summary>
        /// Computes (clamp(input, MinRange, MaxRange) - Baseline) * Scale. For example, range
        /// 0..10, baseline 2, scale 0.5 and input 14 give (10 - 2) * 0.5 = 4.
        /// </summary>
        public class Transform
        {
            public float Scale;
            public float MinRange;
            public float MaxRange;
            public float Baseline;

            public Transform()
            {
                // Defaults leave input unclamped and Scale at 0, so a default Transform adds
                // nothing and its term is skipped in Evaluate.
                MinRange = float.MinValue;
                MaxRange = float.MaxValue;
            }

            public Transform(float scale, float minRange = float.MinValue, float maxRange = float.MaxValue,
                float baseline = 0)
            {
                Scale = scale;
                MinRange = minRange;
                MaxRange = maxRange;
                Baseline = baseline;
            }

            public float Modify(float input)
            {
                // Math.Max is applied last, so if MinRange exceeds MaxRange the result is always
                // MinRange.
                input = Math.Max(Math.Min(input, MaxRange), MinRange);
                input -= Baseline;
                return input * Scale;
            }
        }

        public class Weights
        {
            public readonly Transform Threat;
            public readonly Transform OperationAreaDistance;
            public readonly Transform SquadDistance;
            public readonly Transform DamageDealt;
            public readonly Transform DamageTaken;
            public readonly Transform MoveDistance;
            public readonly Transform TacticalValue;
            /// <summary>
            /// With the 0.2 default, the attack search in Evaluate runs even when both damage
            /// scales are zero, unless IgnoreCombat is set.
            /// </summary>
            public float KillBonus;

            public Weights()
            {
                Threat = new Transform();
                OperationAreaDistance = new Transform();
                SquadDistance = new Transform();
                DamageDealt = new Transform();
                DamageTaken = new Transform();
                MoveDistance = new Transform();
                TacticalValue = new Transform();
                KillBonus = 0.2f;
            }

            /// <summary>
            /// These write-only setters change only Scale and leave range and baseline as they are.
            /// </summary>
            public float threat { set { Threat.Scale = value; } }
            public float operationAreaDistance { set { OperationAreaDistance.Scale = value; } }
            public float squadDistance { set { SquadDistance.Scale = value; } }
            public float damageDealt { set { DamageDealt.Scale = value; } }
            public float damageTaken { set { DamageTaken.Scale = value; } }
            public float moveDistance { set { MoveDistance.Scale = value; } }
            public float tacticalValue { set { TacticalValue.Scale = value; } }
        }
    }
}
