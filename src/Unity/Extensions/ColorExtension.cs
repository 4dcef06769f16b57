/*
 * Converts colours between Pixelpracht and Unity, component by component. The conversion to
 * Pixelpracht discards alpha and always sets it to 1.0.
 */
using Pixelpracht.Drawing;

namespace GalsaNia.BW.Game.Unity.Extensions
{
    public static class ColorExtension
    {
        public static UnityEngine.Color ToUnityColor(this Color color)
        {
            return new UnityEngine.Color((float)color.Red, (float)color.Green, (float)color.Blue, (float)color.Alpha);
        }

        public static Color toPixelprachtColor(this UnityEngine.Color color)
        {
            return new Color(color.r, color.g, color.b, 1.0);
        }
    }
}
