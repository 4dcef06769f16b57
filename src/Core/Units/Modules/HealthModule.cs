/*
 * Tracks a unit's current hit points against the maximum stored in its properties, and raises
 * events as damage and healing land. Init must run first: it fills hit points to the maximum and
 * registers the handler for the destruction effect. Damage that reaches zero, or that effect,
 * queues a "die" effect on the unit. Each turn start applies any self-heal, and saved game state
 * records health as a fraction of the maximum.
 */
using System;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
	public class HealthModule : Module, IGamestateListener, IGameProcessorListener
	{
		private int _hitPoints;

		public event EventHandler<DamageTakenEventArgs> DamageTaken;
		public event EventHandler<HealTakenEventArgs> HealTaken;
		public event EventHandler<PreviewAttackResultOrder> PreviewAttack;

		public int Hitpoints { get { return _hitPoints; } }
		/// <summary>
		/// This is the fraction of the maximum, e.g. 30 of 120 gives 0.25.
		/// </summary>
		public float Health { get { return ((float)_hitPoints / (float)MaxHitpoints); } }
		public int MaxHitpoints 
		{ 
			get 
			{
                if (Container == null)
                    Logger.Log("Container is null!", LogLevel.Log);
                if (Container.Unit == null)
                    Logger.Log("Container is null!", LogLevel.Log);
                if (Container.Unit.Properties == null)
                    Logger.Log("Container is null!", LogLevel.Log);

				// The property value is cast to int, which drops any fractional part.
				return (int)Container.Unit.Properties.Get("hitpoints"); 
			} 
		}

        
		public override void Init(IModuleContainer moduleContainer)
		{
			base.Init(moduleContainer);
			_hitPoints = MaxHitpoints;
            Container.RegisterCallback<UnitEffectOrder>(ExecuteUnitEffectOrder);
		}

        /// <summary>
        /// Applies healing, effectively adding health to the current value
        /// </summary>
        /// <param name="heal">specifies the amount to heal</param>
        /// <returns>the actual heal applied</returns>
        public int ApplyHeal(int heal)
        {
            var oldHitpoints = _hitPoints;
            // Overheal is clamped, and the event and return value report only the real gain: at 90
            // of 100, a heal of 25 ends at 100 and reports 10.
            _hitPoints += heal;
            if (_hitPoints > MaxHitpoints)
                _hitPoints = MaxHitpoints;
            if (HealTaken != null)
                HealTaken(this, new HealTakenEventArgs(Container.Unit, _hitPoints - oldHitpoints));

            return _hitPoints - oldHitpoints;
        }

		public void ApplyDamage(Unit source, int damage)
		{
		    var oldHitpoints = _hitPoints;
			// Hit points stop at zero, so 20 hit points taking 50 damage report 20 dealt before
			// the death check.
			_hitPoints -= damage;
			if (_hitPoints < 0)
				_hitPoints = 0;
            if (DamageTaken != null)
                DamageTaken(this, new DamageTakenEventArgs(Container.Unit, oldHitpoints - _hitPoints, source));

			if (_hitPoints == 0)
			{
				Logger.Log(Container.Unit + " dies a horrible bloody HORSE death!", LogLevel.Log);
				Destroy(source);
			}
		}


		public void PreviewAttackResult(AttackResult result)
		{
			if (PreviewAttack != null)
				PreviewAttack(this, new PreviewAttackResultOrder(result));
		}

		public void Destroy(Unit source)
		{
            // Death is queued as a unit effect rather than carried out here.
            Container.Unit.QueueUnitEffect("die", source);
		}

        public void LoadGameState(IGraphSerializer unitNode)
        {
            var healthNode = unitNode.GetChildNode("health");
            if (healthNode != null)
            {
                // An absolute hp value takes priority; otherwise the saved fraction is scaled and
                // rounded, e.g. 0.5 of 75 is 37.5, which Math.Round's default round-to-even rule
                // makes 38.
                if (healthNode.HasAttribute("hp"))
                    _hitPoints = healthNode.GetAttribute<int>("hp", 0);
                else
                    _hitPoints = (int) Math.Round(healthNode.GetAttribute<float>("health", 0) * MaxHitpoints);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            var healthNode = unitNode.CreateChildNode("health");
            // Only the fraction is stored, so after a reload the hit points can differ from the
            // exact saved value by rounding.
            healthNode.SetAttribute("health", Health);
        }

        private bool ExecuteUnitEffectOrder(UnitEffectOrder o)
        {
            if (o.Effect == "destruction")
            {
                Container.Unit.UnHide();
                Destroy(Container.Unit);
                return true;
            }
            return false;
        }

        public void TurnStarted(Game.Player player, bool isRestart)
        {
            // Neither the player nor the restart flag is checked here; a selfheal fraction of 0.1
            // with a maximum of 75 heals Math.Round(7.5) = 8.
            var healthPercentage = Container.Unit.Properties.Get("selfheal");
            if (healthPercentage > 0)
            {
                int healing = (int)Math.Round(healthPercentage * MaxHitpoints);
                ApplyHeal(healing);
            }
        }

        public void TurnEnded(Game.Player player)
        {
            // nothing to do
        }
	}
}
