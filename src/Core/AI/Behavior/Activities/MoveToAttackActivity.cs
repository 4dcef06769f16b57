/*
 * Scores the actor's current hex and each reachable hex with a forecast-enabled FieldScore. It
 * picks a move that opens an attack on a different target than the current hex allows. Priority
 * reports Never when Plan found no such move, and Plan must run before Priority means anything.
 */
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    class MoveToAttackActivity : MoveActivity
    {
        public MoveToAttackActivity(UnitPerspective p, FieldScore.Weights weights) 
            : base(p, Priorities.MoveToAttack, weights)
        {
            _fieldScore.UseForecast = true;
        }

        public MoveToAttackActivity(UnitPerspective p, Priorities priority, FieldScore.Weights weights) 
            : base(p, priority, weights)
        {
            _fieldScore.UseForecast = true;
        }

        public override int Priority
        {
            get
            {
                // Plan leaves _rating at the -1000 sentinel when nothing qualifies. An accepted
                // move has beaten bestScore, which starts at -1000 or higher, so its rating is
                // always above the sentinel.
                return _rating > -1000 ? (int)_priority : (int)Priorities.Never;
            }
        }

        public override void Plan()
        { 
            _rating = -1000;
            float bestScore = -1000;
            AttackOption currentAtkOption;
            float sameAsCurrentTargetPos = _fieldScore.Evaluate(Actor.Position, out currentAtkOption);
            if (currentAtkOption != null)
                bestScore = sameAsCurrentTargetPos;

            AttackOption evalAtkOption;
            foreach (Hex pos in Actor.MoveOptions)
            {
                float score = _fieldScore.Evaluate(pos, out evalAtkOption);
                if (score > bestScore && evalAtkOption != null)
                {
                    // Moves whose attack hits the same target as from the current hex are skipped
                    // whatever their score, so staying put wins for that target.
                    if (currentAtkOption == null || currentAtkOption.Target != evalAtkOption.Target)
                    {
                        bestScore = score;
                        _bestMoveOption = pos;
                        _rating = score;
                    }
                }
            }
        }
    }
}
