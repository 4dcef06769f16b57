using System;

namespace GalsaNia.BW.Game.Core.Maps
{
	/// <summary>
	/// Campaign progress flags for one node.
	/// </summary>
	public class CampaignNode
	{
		public int NodeId { get; set; }
		public bool Done { get; set; }
		public bool Unlocked { get; set; }
	}

	public class CampaignMap : CampaignNode
	{
		public int MissionNumber { get; set; }
		public Guid MapGuid { get; set; }
	}

	public class CampaignCutscene : CampaignNode
	{
		public string CutsceneId { get; set; }
	}

	public class CampaignVideo : CampaignNode
	{
		public string VideoId { get; set; }
	}
}
