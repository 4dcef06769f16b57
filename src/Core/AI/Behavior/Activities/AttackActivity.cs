/*
 * Rates attacking from the unit's current hex. Plan asks a FieldScore, set to check that the
 * attack action is payable, for the hex's rating and its best attack option. Priority, Act and
 * Simulate all read that stored option, so Plan must run first. With no option, the priority is
 * Never, Act returns null and Simulate adds nothing.
 */
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    /// <summary>
    /// Attacks from where the unit stands: the best attack option on its own hex.
    /// </summary>
    internal class AttackActivity : UnitActivity
    {
        private readonly FieldScore _fieldScore;
        private AttackOption _option;
        private float _rating;

        public AttackActivity(UnitPerspective p, FieldScore.Weights weights)
            : base(p)
        {
            _fieldScore = new FieldScore(p, weights);
            _fieldScore.VerifyAttackActionPayable = true;
        }

        public override int Priority
        {
            get { return _option != null ? (int)Priorities.Attack : (int)Priorities.Never; }
        }

        public override float Rating
        {
            get { return _rating; }
        }

        public override void Plan()
        {
            _rating = _fieldScore.Evaluate(Actor.Position, out _option);
        }

        public override Order Act()
        {
            return _option != null ? Actor.InteractWith(_option.Target) : null;
        }

        public override void Simulate(Forecast forecast)
        {
            if (_option != null)
                forecast.Add(Actor.Unit, _option);
        }
    }
}
