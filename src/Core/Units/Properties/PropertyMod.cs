namespace GalsaNia.BW.Game.Core.Units.Properties
{
	/// <summary>
	/// This class holds a property modifier that is used by the unit property system to buff and debuff unit properties.
	/// A modifier is represented by an operation and a value.
	/// </summary>
	public class PropertyMod
	{
		/// <summary>
		/// The operation that this modifier will perform wrt. it's current value and the value of the modifier.
		/// </summary>
		public PropertyModifierOperation Operation;

		/// <summary>
		/// The value of this modifier.
		/// </summary>
		public float Value;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyMod"/> class.
		/// </summary>
		/// <param name="operation">The operation the modifier should perform.</param>
		/// <param name="value">The value of the modifier, absolute or relative, depending on the operation.</param>
		public PropertyMod(PropertyModifierOperation operation, float value)
		{
			// The operation decides how Value is read. Depending on the operation, the same Value
			// can act as an absolute amount or as a relative one.
			Operation = operation;
			Value = value;
		}
	}
}
