/*
 * Pairs a name with one RequiredStat child as a plain data holder.
 */
namespace GalsaNia.BW.Game.Core.Achievements
{
	public class RequiredStatBundle
    {
		public string name;

		public RequiredStat child;
	}
}
