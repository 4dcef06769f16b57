/*
 * Holds fixed faction colors, each given as 0–255 channel values divided by 255.0 into the 0–1
 * range, with alpha always 1.
 */
namespace GalsaNia.BW.Game.Core.Game {
using Pixelpracht.Drawing;
public static class FactionColors {
	/// <summary>
	/// Dividing by 255.0, not 255, keeps the math floating-point: 177 / 255 in integers would be 0,
	/// while 177 / 255.0 ≈ 0.694.
	/// </summary>
	public static readonly Color COLOR_RED = new Color(177 / 255.0, 8 / 255.0, 8 / 255.0, 1.0);
	public static readonly Color COLOR_GREEN = new Color(0 / 255.0, 255 / 255.0, 48 / 255.0, 1.0);
	public static readonly Color COLOR_ORANGE = new Color(255 / 255.0, 110 / 255.0, 16 / 255.0, 1.0);
	public static readonly Color COLOR_PURPLE = new Color(121 / 255.0, 21 / 255.0, 215 / 255.0, 1.0);
	public static readonly Color COLOR_CYAN = new Color(52 / 255.0, 205 / 255.0, 226 / 255.0, 1.0);
	public static readonly Color COLOR_PINK = new Color(240 / 255.0, 110 / 255.0, 170 / 255.0, 1.0);
	public static readonly Color COLOR_BLACK = new Color(0 / 255.0, 0 / 255.0, 0 / 255.0, 1.0);
	public static readonly Color COLOR_YELLOW = new Color(204 / 255.0, 197 / 255.0, 8 / 255.0, 1.0);
	public static readonly Color COLOR_BLUE = new Color(20 / 255.0, 86 / 255.0, 237 / 255.0, 1.0);
}
}
