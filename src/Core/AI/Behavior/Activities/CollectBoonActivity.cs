/*
 * Plans a unit move toward one reachable boon of the configured types. It picks the boon whose
 * position scores highest on a field score that ignores combat. Plan must run before Act, because
 * Act moves to the boon Plan chose. Priority and Rating report that choice to whatever compares
 * activities.
 */
using System;
using System.Linq;

using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    class CollectBoonActivity : UnitActivity
    {
        protected Boon _selectedBoon;
        protected float _bestScore;
        protected FieldScore _fieldScore;
        private readonly Type[] _boonTypes;

        public CollectBoonActivity(UnitPerspective p, FieldScore.Weights weights, params Type[] boonTypes)
            : base(p)
        {
            // IgnoreCombat is set so that the boon's position is scored without combat terms.
            _fieldScore = new FieldScore(p, weights) { IgnoreCombat = true };
            _boonTypes = boonTypes;
        }

        public override void Plan()
        {
            // Starting far below any likely score lets the first matching boon win. Clearing the
            // selection drops the choice made by an earlier Plan call.
            _bestScore = -1000;
            _selectedBoon = null;

            foreach (var boon in Actor.ReachableBoons)
            {
                // Only exact runtime types in the list match, so a subclass of a listed boon type
                // is skipped.
                if (!_boonTypes.Contains(boon.GetType()))
                    continue;

                var score = _fieldScore.Evaluate(boon.Position) + 1; // so units without a score will go for a boon
                if (score > _bestScore)
                {
                    _bestScore = score;
                    _selectedBoon = boon;
                }
            }
        }

        public override Order Act()
        {
            // Needs a boon chosen by the latest Plan call. Priority is 0 when none was found.
            return Actor.MoveTo(_selectedBoon.Position);
        }

        public override int Priority
        {
            // Reports 2 only when Plan found a matching reachable boon, and 0 otherwise.
            get { return _selectedBoon != null ? 2 : 0; }
        }

        public override float Rating
        {
            get { return _bestScore; }
        }
    }
}
