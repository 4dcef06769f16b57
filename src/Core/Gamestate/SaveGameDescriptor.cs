/*
 * Holds data about one saved game on top of GameDescriptor's fields: the file name, display name,
 * date, campaign and campaign node ids, and map id.
 */
using System;

namespace GalsaNia.BW.Game.Core.Gamestate
{
	public class SaveGameDescriptor : GameDescriptor
	{
		private string _filename;
		
		public string Filename
		{
			get { return _filename; }
			set
			{
				// The field is assigned only when the value differs.
				if (_filename != value)
				{
					_filename = value;
				}
			}
		}
		
		public string Name
		{
			get;
			set;
		}
		
		public DateTime Date
		{
			get;
			set;
		}

		public int CampaignId
		{
			get;
			set;
		}

		public int CampaignNodeId
		{
			get;
			set;
		}

        public Guid MapGuid
        { 
            get;
            set; 
        }
	}
}
