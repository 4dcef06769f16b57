using GalsaNia.BW.Game.Core.Units.Properties;

namespace GalsaNia.BW.Game.Core.Units.Properties
{
    /// <summary>
    /// Holds a PropertyMod and the name of its value in the source Property.
    /// </summary>
    public class AuraPropertyMod
    {
        public PropertyMod PropertyMod;
        public string ValueName;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuraPropertyMod"/> class.
        /// </summary>
        /// <param name="valueName">Name of value in source Property.</param>
        /// <param name="mod">Propertymod.</param>
        public AuraPropertyMod(string valueName, PropertyMod mod)
        {
            // ValueName selects which value of the source Property feeds this mod. The mod is kept
            // as given, not copied.
            ValueName = valueName;
            PropertyMod = mod;
        }
    }
}
