/*
 * Plan caches whether the actor can act on itself, and Priority and Rating read that cached flag:
 * SelfInteract priority with rating 1, or Never with rating 0. Act issues the actor's
 * self-interaction order. Plan must run before Priority or Rating reflect the current state.
 */
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    class SelfInteractActivity : UnitActivity
    {
        protected bool _selfInteractionPossible;
        
        public SelfInteractActivity(UnitPerspective p)
            : base(p)
        { }

        public override void Plan()
        {
            _selfInteractionPossible = Actor.CanSelfInteract();
        }

        public override Order Act()
        {
            return Actor.SelfInteract();
        }

        public override int Priority
        {
            get 
            {
                return _selfInteractionPossible ? (int)Priorities.SelfInteract : (int)Priorities.Never;
            }
        }

        public override float Rating
        {
            get
            {
                return _selfInteractionPossible ? 1 : 0;
            }
        }
    }
}
