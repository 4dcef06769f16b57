using System;
using GalsaNia.BW.Game.Core.Game;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Model
{
	/// <summary>
	/// Flat copy of one PlayerDescriptor for the online map record; the parameterless constructor
	/// lets deserializers build it empty.
	/// </summary>
	public class OnlineMapPlayerDescriptor
	{
		public OnlineMapPlayerDescriptor() {
		}

		public OnlineMapPlayerDescriptor(PlayerDescriptor player) {
			team = player.Team;
			faction = player.Faction;
			playerType = player.PlayerType;
			// The allied team array is assigned, not copied, so this descriptor and the source
			// player share one array.
			alliedTeams = player.AlliedTeams;
		}

		public int team { get; set; }
		public string faction { get; set; }

		public PlayerType playerType { get; set; }
		public int[] alliedTeams { get; set; }
	}

	public class OnlineMapDescriptor
	{
		public OnlineMapDescriptor()
		{
		}

		/// <summary>
		/// Builds the upload form of a map; mapId, avgRating, mapType, mapDataId and revision stay
		/// at their defaults here.
		/// </summary>
		public OnlineMapDescriptor(MapDescriptor mapDescriptor)
		{
			displayName = mapDescriptor.DisplayName;
			size = mapDescriptor.Size.ToString();

			if (mapDescriptor.Tags != null) {
				// Tags are joined with commas and no spaces, e.g. {"desert","duel","2v2"} becomes
				// "desert,duel,2v2".
				if (mapDescriptor.Tags.Length > 1) {
					tags = mapDescriptor.Tags.Aggregate((a, b) => a + "," + b);
				} else if (mapDescriptor.Tags.Length == 1) {
					tags = mapDescriptor.Tags[0];
				}
			}

			description = mapDescriptor.Description;
			imageUrl = mapDescriptor.PreviewImage;
			uid = mapDescriptor.Uid.ToString();
			ownerId = mapDescriptor.Creator;

            // player descriptors
            if (mapDescriptor.Players != null) {
				// Players stays null when the map has no player list, rather than becoming an
				// empty array.
				List<OnlineMapPlayerDescriptor> descriptors = new List<OnlineMapPlayerDescriptor>();

				foreach (PlayerDescriptor descriptor in mapDescriptor.Players) {
					descriptors.Add(new OnlineMapPlayerDescriptor(descriptor));
				}

				players = descriptors.ToArray();
			}

			// override descriptions
		    var overrideDescData = ResourceManager.CreateSerializer("overrideDescriptionData");
			var languages = mapDescriptor.GetOverrideDescriptionsLanguages();
			foreach (var language in languages)
			{
				var descNode = overrideDescData.CreateChildNode("description");
				descNode.SetAttribute("lang", language);
				descNode.Text = mapDescriptor.GetOverrideDescription(language);
			}

			// This runs even when there are no languages, so an empty tree is still packed.
			overrideDescriptionData = ResourceManager.PackBase64(overrideDescData);
        }

		/// <summary>
		/// Map id is the unique id of the map, for the server it is the equivalant to MAP.id
		/// </summary>
	    public int mapId { get; set; }

		/// <summary>
		/// Name of the map
		/// </summary>
		public string displayName { get; set; }

		/// <summary>
		/// The size of the map.
		/// See <see cref="MapSize"/>
		/// </summary>
		public string size { get; set; }

		/// <summary>
		/// Comma seperated list of tags for this map, useful for search queries.
		/// According to the <see cref="MapDescriptor"/>, each map can have
		/// arbitrary number of tags. The server on the other hand only supports
		/// one text field, thus the tags need to be converted in a comma seperated mess.
		/// E.g.: "first_map, second_map, ..."
		/// </summary>
		public string tags { get; set; }

		/// <summary>
		/// Description of the map
		/// </summary>
		public string description { get; set; }

		/// <summary>
		/// Override description of the map
		/// </summary>
		public string overrideDescriptionData { get; set; }

		/// <summary>
		/// Image url:
		/// Should point to some file "balancing.png"
		/// to look up the image it will then automatically refer to "balancing_big.png".
		/// Therefore only upload those _big files
		/// </summary>
		public string imageUrl { get; set; }

		/// <summary>
		/// The unique userid or uid from MapDescriptor
		/// </summary>
		public string uid { get; set; }

		/// <summary>
		/// This field is writable even for users, it represents the average
		/// rating of the map. eg: 3.5446 etc.
		/// </summary>
		public double avgRating { get; set; }

		/// <summary>
		/// Type of the map. Used for online callbacks
		/// See <see cref="OnlineMapType"/>
		/// </summary>
		public OnlineMapType mapType { get; set; }

		/// <summary>
		/// Owner id of the map. Should be the same as MAP.OWNER_ID
		/// as returned from the server
		/// </summary>
		public int ownerId { get; set; }

		/// <summary>
		/// Map data id is a map data reference, it is set to 0
		/// by default and filled when uploading the map data
		/// (thus sending via file upload only MAP_DATA)
		/// The server will then set MAP_DATA_ID from MAP_DATA.ID
		/// </summary>
		public int mapDataId { get; set; }

		/// <summary>
		/// Revision. Will be ignored when getting filled in from client,
		/// when data gets download it will show the actual revision number
		/// </summary>
		public int revision { get; set; }

        /// <summary>
        /// Player Descriptors
        /// </summary>
        public OnlineMapPlayerDescriptor[] players { get; set; }
	}

	/// <summary>
	/// One user's rating and comment for a map revision.
	/// </summary>
	public class MapRating
	{
		public OnlineUser user { get; set; }
		public int map_id { get; set; }
		public int rating { get; set; }
		public string comment { get; set; }
		public int revision { get; set; }
	}
}
