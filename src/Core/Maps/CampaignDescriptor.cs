/*
 * Plain data holder describing a campaign. It holds an id, a name, two descriptions, nodes keyed
 * by integer, a save-game descriptor and a follow-up id, and has no behavior.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Gamestate;
using GalsaNia.BW.Game.Core.Maps;

namespace GalsaNia.BW.Game.Core.Maps
{
    public class CampaignDescriptor
    {
        public int CampaignId { get; set; }
        public string CampaignName { get; set; }
        public string Description { get; set; }
        public string LockedDescription { get; set; }
        public Dictionary<int, CampaignNode> Nodes { get; set; }
        public SaveGameDescriptor SaveGame { get; set; }
        public int FollowUpId { get; set; }
    }
}
