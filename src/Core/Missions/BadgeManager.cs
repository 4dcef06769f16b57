/*
 * Holds two badge thresholds, maximum rounds and maximum units lost, plus an Active flag. It reads
 * and writes the thresholds as badge child nodes with name and value attributes. Save writes both
 * thresholds, while Active is never serialized.
 */
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions {
  public class BadgeManager {
    #region Public properties

    public int MaxRounds { get; set; }
    public int MaxUnitsLost { get; set; }

    public bool Active { get; set; }

    #endregion

    public BadgeManager() {
      Reset();
    }

    internal void Reset() {
      Active = false;
      MaxRounds = 0;
      MaxUnitsLost = 0;
    }

    /// <summary>
    /// Unknown names are ignored, and a known badge without a value sets 0. Reset isn't called, so
    /// thresholds missing from the node keep their earlier values.
    /// </summary>
    internal void Load(IGraphSerializer badgesNode) {
      string badgename;
      foreach(IGraphSerializer badgenode in badgesNode.GetChildNodes("badge")) {
        badgename = badgenode.GetAttribute("name", "");
        switch(badgename) {
          case "maxRounds":
            MaxRounds = badgenode.GetAttribute("value", 0);
            break;
          case "maxUnitsLost":
            MaxUnitsLost = badgenode.GetAttribute("value", 0);
            break;
        }
      }
    }

    internal void Save(IGraphSerializer badgesNode) {
      IGraphSerializer badgeNode = badgesNode.CreateChildNode("badge");
      badgeNode.SetAttribute("name", "maxRounds");
      badgeNode.SetAttribute("value", MaxRounds);

      badgeNode = badgesNode.CreateChildNode("badge");
      badgeNode.SetAttribute("name", "maxUnitsLost");
      badgeNode.SetAttribute("value", MaxUnitsLost);
    }

  }
}
