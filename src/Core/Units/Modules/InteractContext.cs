/*
 * Holds attacker and defender health values as floats for one interaction; it contains no logic.
 */
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Units.Modules;
using Pixelpracht.Geometry2D;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class InteractContext
    {
        public float AttackerHealth { get; set; }
        public float DefenderHealth { get; set; }
    }
}
