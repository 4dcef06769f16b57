/*
 * Describes a unit ability and decides whether a source unit may use it on a target. CanBeUsedOn
 * runs faction, range, resource, self-tag and target-tag checks in that order and reports the
 * first failure with a reason. CanGenerallyBeUsedOn runs the same checks except range. Use re-runs
 * the check against the source's own resources, pays Costs, and then calls internalUse, which
 * subclasses override to build their result. Range and other numbers come from Properties,
 * adjusted by the source unit through GetModifiedProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    public class Tool
    {
        /// <summary>
        /// Base values such as "minRange" and "maxRange", read through GetModifiedProperty.
        /// </summary>
        public readonly PropertySet Properties = new PropertySet();
        public string Type { get; set; }
        public ResourceCostCollection Costs { get; set; }        
        
        public ActionType ActionCost { get; set; }
        public FactionRelation AffectedFaction { get; set; }
        public InteractionType InteractionTypes { get; set; }
        public string Animation { get; set; }

        public TagCollection SelfIncludeTags { get; set; }
        public TagCollection SelfExcludeTags { get; set; }
        public TagCollection TargetIncludeTags { get; set; }
        public TagCollection TargetExcludeTags { get; set; }

        public string EffectOnSelf { get; set; }
        public string EffectOnOpponent { get; set; }

        public Tool()
        {
            ActionCost = ActionType.Attack;
            InteractionTypes = InteractionType.NONE;
        }

        public CanInteractResult CanBeUsedOn(Unit sourceUnit, Unit targetUnit, ResourceCollection resources)
        {
            // Uses the units' current placements; the overload below lets callers test other
            // positions.
            return CanBeUsedOn(sourceUnit, sourceUnit.Placement.Position, targetUnit, targetUnit.Placement.Position, resources);
        }

        public virtual CanInteractResult CanBeUsedOn(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition, ResourceCollection resources)
        {
            // The order of checks decides the reason reported: a target that is both out of range
            // and unaffordable reports NOT_IN_RANGE.
            if (!CanAffectFaction(sourceUnit, targetUnit))
            {
                return new CanInteractResult(false, CannotInteractReason.UNIT_NOT_MATCHING, this);
            }

            if (!InRange(sourceUnit, sourcePosition, targetUnit, targetPosition))
            {
                return new CanInteractResult(false, CannotInteractReason.NOT_IN_RANGE, this);
            }

            // Costs.CanPay fills in the missing resource name. Only "material" and "ammo" map to
            // their own reasons; any other name gives OUT_OF_UNKNOWN_RESOURCE.
            string missingResource = "";
            if (!CanPay(resources, ref missingResource))
            {
	            var resType = CannotInteractReason.OUT_OF_UNKNOWN_RESOURCE;
	            if (missingResource == "material")
	            {
		            resType = CannotInteractReason.OUT_OF_MATERIAL;
	            }
				else if (missingResource == "ammo")
				{
					resType = CannotInteractReason.OUT_OF_AMMO;
				}

	            return new CanInteractResult(false, resType, this);
            }

            if (!TagsMatch(sourceUnit, SelfIncludeTags, SelfExcludeTags))
            {
                // This failure carries reason NONE, so callers must test Possible rather than the
                // reason.
                return new CanInteractResult(false, CannotInteractReason.NONE, this);
            }

            if (!TagsMatch(targetUnit, TargetIncludeTags, TargetExcludeTags))
            {
                return new CanInteractResult(false, CannotInteractReason.UNIT_NOT_MATCHING, this);
            }

            return new CanInteractResult(true, CannotInteractReason.NONE, this);
        }

        /// <summary>
        /// Without the range check, this only tells whether the pairing works from some position.
        /// </summary>
        public virtual bool CanGenerallyBeUsedOn(Unit sourceUnit, Unit targetUnit, ResourceCollection resources)
        {
            return CanAffectFaction(sourceUnit, targetUnit)
                   && CanPay(resources)
                   && TagsMatch(sourceUnit, SelfIncludeTags, SelfExcludeTags)
                   && TagsMatch(targetUnit, TargetIncludeTags, TargetExcludeTags);
        }

        private bool TagsMatch(Unit unit, TagCollection includeTags, TagCollection excludeTags)
        {
            return unit.Tags.AreMatching(includeTags, excludeTags);
        }

        /// <summary>
        /// Flag values: NOTFRIEND is 5 and ALL is 7.
        /// </summary>
        [Flags]
        public enum FactionRelation
        {
            NONE,
            NEUTRAL = 1,
            FRIEND = 2,
            ENEMY = 4,
            NOTFRIEND = NEUTRAL | ENEMY,
            ALL = (NEUTRAL | FRIEND |ENEMY)
        }

        [Flags]
        public enum InteractionType
        {
            NONE,
            ATTACK = 1,
            HEAL = 2,
            CONQUER = 4,
            /// <summary>
            /// ANY sets all eight low bits.
            /// </summary>
            ANY = 255
        }

        public SpatialRange GetRange(Unit sourceUnit)
        {
            // Modified values are truncated to int, so 2.9 becomes range 2.
            return new SpatialRange((int)GetModifiedProperty("minRange", sourceUnit), (int)GetModifiedProperty("maxRange", sourceUnit));
        }

        protected bool CanAffectFaction(Unit sourceUnit, Unit targetUnit)
        {
            FactionRelation relation = sourceUnit.GetFactionRelation(targetUnit);
            // Every bit of the relation must be in AffectedFaction. With NOTFRIEND (5), ENEMY (4)
            // gives 5&4=4 and passes, while FRIEND (2) gives 0 and fails. A NONE relation always
            // passes.
            return (AffectedFaction & relation) == relation;
        }

        protected bool CanPay(ResourceCollection resource)
        {
            // A tool with no Costs is free.
            if (Costs == null)
            {
                return true;
            }
            return Costs.CanPay(resource);
        }

        protected bool CanPay(ResourceCollection resource, ref string missingResource)
        {
            if (Costs == null)
            {
                return true;
            }
            return Costs.CanPay(resource, ref missingResource);
        }

        protected bool Pay(ResourceCollection resource)
        {
            if (Costs == null)
            {
                return true;
            }
            return Costs.Pay(resource);
        }

        public InteractWithUnitEventArgs Use(Unit sourceUnit, Unit targetUnit, InteractContext context)
        {
            // Pay runs only after the check succeeds, and both use the source's own resources.
            // Null is returned if either step fails.
            if (CanBeUsedOn(sourceUnit, targetUnit, sourceUnit.Resources).Possible && Pay(sourceUnit.Resources))
            {
                return internalUse(sourceUnit, targetUnit, context);
            }
            return null;
        }

        /// <summary>
        /// The base version only records source, target and tool; Weapon overrides it to attach an
        /// attack result.
        /// </summary>
        virtual protected InteractWithUnitEventArgs internalUse(Unit sourceUnit, Unit targetUnit, InteractContext context)
        {
            return new InteractWithUnitEventArgs(sourceUnit, targetUnit, this);
        }

        protected float GetModifiedProperty(string propertyName, Unit unit)
        {
            // Without a unit the raw base value is returned; otherwise the unit adjusts it, keyed
            // by this tool's Type.
            if (unit == null)
            {
                return Properties.Get(propertyName);
            }
            return unit.ModifyProperty(Type, propertyName, Properties.Get(propertyName));
        }

        protected bool InRange(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition)
        {
            // Every blocked hex of the source, moved to sourcePosition, is paired with every
            // blocked hex of the target. The tool is in range if any pair's distance lies within
            // [Min, Max]. FindValidPairs is lazy, so Any stops at the first such pair.
            var validHexPairs = GetRange(sourceUnit).FindValidPairs(
                sourceUnit.Placement.GetBlockedHexesRelativeTo(sourcePosition),
                targetUnit.Placement.GetBlockedHexesRelativeTo(targetPosition));

            return validHexPairs.Any();
        }

        protected bool InRange(Unit sourceUnit, Unit targetUnit)
        {
            // Same test, using the units' current blocked hexes.
            return GetRange(sourceUnit).FindValidPairs(sourceUnit.Placement.BlockedHexes, targetUnit.Placement.BlockedHexes).Any();
        }

        /// <summary>
        /// Strings are matched exactly. An unknown value gives NONE, which then passes only the
        /// NONE relation.
        /// </summary>
        internal static FactionRelation GetAffectedFactionFromString(string affectedFaction)
        {
            switch (affectedFaction)
            {
                case "all":
                    return FactionRelation.ALL;
                case "friend":
                    return FactionRelation.FRIEND;
                case "notfriend":
                    return FactionRelation.NOTFRIEND;
                case "enemy":
                    return FactionRelation.ENEMY;
                case "neutral":
                    return FactionRelation.NEUTRAL;
                default:
                    break;
            }

            return Tool.FactionRelation.NONE;
        }

        public virtual bool AllowsOpportunityAttack
        {
            get { return _allowsOpportunityAttack; }
            set { _allowsOpportunityAttack = value; }
        }

        private bool _allowsOpportunityAttack = false;

        public struct SpatialRange
        {
            public int Min;
            public int Max;

            public SpatialRange(int min, int max)
            {
                Min = min;
                Max = max;
            }

            /// <summary>
            /// Scans the square of offsets from -Max to Max on both axes and yields every hex whose
            /// distance lies within [Min, Max]; with Max 2 that is 25 candidates. When Min is 1 the
            /// reference hex is yielded first, even though its distance 0 fails the loop's test.
            /// </summary>
            public IEnumerable<Hex> RelativeTo(Hex referencePos)
            {
                if (Min == 1)
                {
                    yield return referencePos;
                }

                for (int x = -Max; x <= Max; x++)
                {
                    for (int y = -Max; y <= Max; y++)
                    {
                        var pos = referencePos;
                        pos.X += x;
                        pos.Y += y;
                        int distance = pos.Distance(referencePos);

                        if (distance <= Max && distance >= Min)
                        {
                            yield return pos;
                        }
                    }
                }
            }

            /// <summary>
            /// Lazy, and ordered by the first sequence's hexes; both bounds are inclusive.
            /// </summary>
            internal IEnumerable<HexPair> FindValidPairs(IEnumerable<Hex> first, IEnumerable<Hex> second)
            {
                foreach (var firstHex in first)
                {
                    foreach (var secondHex in second)
                    {
                        var distance = firstHex.Distance(secondHex);
                        if (distance >= Min && distance <= Max)
                        {
                            yield return new HexPair(firstHex, secondHex);
                        }
                    }
                }
            }

            public class HexPair
            {
                public Hex First;
                public Hex Second;
                public HexPair(Hex first, Hex second)
                {
                    First = first;
                    Second = second;
                }
            }    
        }
    }
}
