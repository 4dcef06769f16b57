/*
 * Moves a unit to the reachable hex with the best field score. Plan scores the current position
 * and every move option with a FieldScore built from the given weights and keeps the best hex. Act
 * turns that hex into a move order, so Plan must run first.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.AI.Intel;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    /// <summary>
    /// Process unit movements only. Use subclasses for more complex behavior
    /// </summary>
    internal class MoveActivity : UnitActivity
    {
        protected UnitActivity.Priorities _priority;
        protected float _rating;
        protected Hex _bestMoveOption;
        protected FieldScore _fieldScore;

        public MoveActivity(UnitPerspective p, UnitActivity.Priorities priority, FieldScore.Weights weights) :
            base(p) 
        {
            _priority = priority;
            _rating = 0f;
            _fieldScore = new FieldScore(p, weights);
        }

        public override int Priority
        {
            get 
            {
                // Gives priority 0 (Never, the first enum member) when Plan found no improvement.
                if (_rating > 0)
                    return (int) _priority;
                else return 0;
            }
        }

        public override float Rating { get { return _rating; } }


        

        public override void Plan()
        {
            _rating = 0f;
            float startScore = _fieldScore.Evaluate(Actor.Position);
            float highScore = startScore;

            foreach (Hex moveOption in Actor.MoveOptions)
            {
                float score = _fieldScore.Evaluate(moveOption);
                if (score > highScore)
                {
                    highScore = score;
                    _bestMoveOption = moveOption;
                    // Only strictly higher scores win, so the rating is the gain over staying put:
                    // current 2, then options scoring 3 and 5, gives rating 3 for the second.
                    _rating = score - startScore;
                }
            }

        }

        public override Order Act()
        {
            return Actor.MoveTo(_bestMoveOption);
        }
    }
}
