/*
 * Builds map metadata from online map records, including the settings for each player slot and
 * descriptions in several languages, and turns player slots into game Player objects with faction
 * names and colors. The online-record constructor chains to the default one, so every property
 * starts with a non-null default before the online values overwrite it. Language-specific
 * descriptions live in a private dictionary that is filled from a base64-packed node graph and
 * read back through get, set and delete methods.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Resources;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Maps
{
	public class PlayerDescriptor
	{
		public PlayerDescriptor()
		{
			this.Team = 0;
			this.Faction = null;
			this.PlayerType = PlayerType.LocalHuman;
			this.AlliedTeams = null;
		}

		/// <summary>
		/// AlliedTeams keeps the same array reference as the online record, so the two share it.
		/// </summary>
		public PlayerDescriptor(OnlineMapPlayerDescriptor omp)
		{
			this.Team = omp.team;
			this.Faction = omp.faction;
			this.PlayerType = omp.playerType;
			this.AlliedTeams = omp.alliedTeams;
		}

		public string Faction { get; set; }

		public int Team { get; set; }

		public PlayerType PlayerType { get; set; }

		public int[] AlliedTeams { get; set; }
	}

	public class MapDescriptor
	{
		private Dictionary<string, string> _descriptionsByLanguage;

		public MapDescriptor()
		{
			this.DisplayName = string.Empty;
			this.Size = MapSize.Medium;
			this.Tags = new string[] { };
			this.Description = string.Empty;
			this.PreviewImage = string.Empty;
			this.Uid = Guid.Empty;
			this.Players = new PlayerDescriptor[] { };
			this.Creator = -1;
			this.AverageRating = 0.0f;
			this._descriptionsByLanguage = new Dictionary<string, string>();
		}

		/// <summary>
		/// Guid parsing and a null players list are not caught, so either failure makes the whole
		/// constructor throw.
		/// </summary>
		public MapDescriptor(OnlineMapDescriptor desc) : this()
		{
			this.MapId = desc.mapId;
			this.AverageRating = (float)desc.avgRating;
			this.DisplayName = desc.displayName;
			try
			{
				// Enum.Parse matches exact member names or numeric strings. "Large" and "3" both
				// give Large, while "large" or null throws and falls back to Medium.
				this.Size = (MapSize)Enum.Parse(typeof(MapSize), desc.size);
			}
			catch (Exception)
			{
				this.Size = MapSize.Medium;
			}
			// "a,b" gives ["a","b"]. An empty string gives one empty tag, not an empty array.
			this.Tags = desc.tags == null ? new string[] { } : desc.tags.Split(',');
			this.Description = desc.description;
			this.PreviewImage = desc.imageUrl;
			this.Uid = new Guid(desc.uid);
			var playerDescs = new List<PlayerDescriptor>();
			foreach (var mp in desc.players)
			{
				playerDescs.Add(new PlayerDescriptor(mp));
			}
			this.Players = playerDescs.ToArray();
			this.Creator = desc.ownerId;
			// Load Description overrides (i.e. localization)
			IGraphSerializer overrideDescriptionNode;
			// Each description node's "lang" attribute becomes the key, with "" when it is
			// missing. A later node with the same language overwrites an earlier one.
			if (!string.IsNullOrEmpty(desc.overrideDescriptionData))
			{
				overrideDescriptionNode = ResourceManager.UnpackBase64(desc.overrideDescriptionData, "overrideDescriptionData");
				foreach (var descriptionNode in overrideDescriptionNode.GetChildNodes("description"))
				{
					this.SetOverrideDescription(descriptionNode.GetAttribute("lang", ""), descriptionNode.Text);
				}
			}
		}

		public int Creator { get; set; }
		public string DisplayName { get; set; }
		public PlayerDescriptor[] Players { get; set; }
		public MapSize Size { get; set; }
		public string[] Tags { get; set; }
		public string Description { get; set; }
		public string PreviewImage { get; set; }
		public Guid Uid { get; set; }
		/// <summary>
		/// Neither constructor sets this.
		/// </summary>
		public Texture2D previewTexture { get; set; }
		public int MapId { get; set; }
		public float AverageRating { get; set; }

		/// <summary>
		/// Yields one Player per descriptor, in order. A faction outside the four known names,
		/// including null, leaves Name and Color as the Player constructor set them.
		/// </summary>
		public IEnumerable<Player> GetPlayers(Translator translator)
		{
			var players = new List<Player>();
			foreach (PlayerDescriptor pd in Players)
			{
				Player newPlayer = new Player(pd.Team, pd.PlayerType);
				switch (pd.Faction)
				{
					case "telit":
						newPlayer.Name = translator.Translate("faction_telit");
						newPlayer.Color = FactionColors.COLOR_BLUE;
						break;
					case "yerla":
						newPlayer.Name = translator.Translate("faction_yerla");
						newPlayer.Color = FactionColors.COLOR_RED;
						break;
					case "lumati":
						newPlayer.Name = translator.Translate("faction_lumati");
						newPlayer.Color = FactionColors.COLOR_PURPLE;
						break;
					case "residents":
						newPlayer.Name = translator.Translate("faction_residents");
						newPlayer.Color = FactionColors.COLOR_ORANGE;
						break;
				}
				newPlayer.AlliedTeams = pd.AlliedTeams;
				players.Add(newPlayer);
			}
			return players;
		}

		/// <summary>
		/// Returns null when the language has none. A stored null description reads back as "", so
		/// null and empty stay distinct. A null language makes the dictionary throw.
		/// </summary>
		public string GetOverrideDescription(string language)
		{
			if (this._descriptionsByLanguage.ContainsKey(language))
			{
				return this._descriptionsByLanguage[language];
			}
			return null;
		}

		public void SetOverrideDescription(string language, string description)
		{
			this._descriptionsByLanguage[language] = description ?? string.Empty;
		}

		/// <summary>
		/// Returns the live key collection, so changing overrides while enumerating it throws.
		/// </summary>
		public IEnumerable<string> GetOverrideDescriptionsLanguages()
		{
			return this._descriptionsByLanguage.Keys;
		}

		/// <summary>
		/// Deleting a language that has no override does nothing.
		/// </summary>
		public void DeleteOverrideDescription(string language)
		{
			if (!this._descriptionsByLanguage.ContainsKey(language))
			{
				return;
			}
			this._descriptionsByLanguage.Remove(language);
		}

		public enum MapSize { Tiny, Small, Medium, Large, Huge }
	}

	public class MapData
	{
		public string Name { get; set; }
		public string Filename { get; set; }
		public IGraphSerializer Data { get; set; }
	}
}
