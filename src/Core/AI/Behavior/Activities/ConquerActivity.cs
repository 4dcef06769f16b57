/*
 * Picks a field from which the actor can conquer something, then moves the actor there and
 * performs the conquest. Plan scores every field in the actor's move options plus its current
 * position, and keeps the highest-scoring field that offers a conquer interaction. Act moves the
 * actor until it stands on that field, then interacts. Priority and Rating only report whether
 * Plan found a target, so Plan must run before they are read or Act is called.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using static GalsaNia.BW.Game.Core.Units.Weapons.Tool;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
	class ConquerActivity : UnitActivity
	{
		protected Hex _conquerPosition;
		protected Unit _conquerTarget;
		protected FieldScore _fieldScore;

		public ConquerActivity(UnitPerspective p, FieldScore.Weights weights) : base(p)
		{
			_fieldScore = new FieldScore(p, weights);
			// This setting applies to every Evaluate call that Plan makes.
			_fieldScore.IgnoreCombat = true;
		}

		public override void Plan()
		{
			// A field scoring at or below -1000 can never be chosen. Because the comparison is
			// strict, a tie keeps the field found first.
			float bestScore = -1000;
			_conquerTarget = null;
			foreach (Hex field in Actor.MoveOptions.Concat(new []{(Hex)Actor.Position}))
			{
				InteractOption option = Actor.GetInteractOptions(field, InteractionType.CONQUER, true).FirstOrDefault();
				if (option != null)
				{
					float score = _fieldScore.Evaluate(field);
					if (score > bestScore)
					{
						bestScore = score;
						_conquerPosition = field;
						_conquerTarget = option.Target;
					}
				}
			}
		}
		
		public override Order Act()
		{
			// Repeated Act calls return move orders until the actor reaches the planned field;
			// only then is the interaction ordered.
			if (Actor.Position != _conquerPosition)
				return Actor.MoveTo(_conquerPosition);
			return Actor.InteractWith(_conquerTarget);
		}

		public override int Priority
		{
			get
			{
				if (_conquerTarget == null)
					return 0;
				return 2;
			}
		}

		public override float Rating
		{
			get
			{
				return _conquerTarget == null ? 0 : 1;
			}
		}
	}
}
