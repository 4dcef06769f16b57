using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// The AI's estimate of one attack: the damage range, whether it kills, and how much it is
	/// worth. A default value stands for no damage.
	/// </summary>
	public struct AttackResult
	{
		public Weapon.DamageRange Damage;
		public bool IsFatal;
		public float Rating;
	}
}
