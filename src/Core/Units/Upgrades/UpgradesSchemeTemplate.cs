/*
 * Models an upgrade scheme as a list of entries whose name, grid position and prerequisite are
 * plain strings.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Upgrades
{
    public class UpgradeScemeEntry
    {
        public string Name { get; set; }
        public string GridPosition { get; set; }
        public string Prerequisite { get; set; }
    }
	
	public class UpgradeSchemeTemplate : List<UpgradeScemeEntry>
	{
	}
}
