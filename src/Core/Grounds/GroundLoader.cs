/*
 * Reads ground and street definitions from a manifest node into the two definition collections
 * passed in. LoadManifest first collects texture name → path pairs. It then builds each ground
 * definition, looking up its texture path by the ground's basetex name, and finally builds each
 * street definition. Both kinds parse their minimap colour with ColorFromString.
 */
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Grounds
{
	public class GroundLoader : IManifestLoader
	{
		private readonly GroundDefinitions _groundDefs;
		private readonly StreetDefinitions _streetDefs;
		
		public GroundLoader(GroundDefinitions groundDefs, StreetDefinitions streetDefs)
		{
			_groundDefs = groundDefs;
			_streetDefs = streetDefs;
		}

		private GroundDefinition LoadSingleDefintion(IGraphSerializer groundElement, string path)
		{
			var def = new GroundDefinition();

			def.Name = groundElement.GetAttribute<string>("name", null);
			def.MapID = groundElement.GetAttribute<int>("mapid", 0);
			def.TexturePath = path;
			def.Type = groundElement.GetAttribute<string>("type", null);
			def.JamFactor = groundElement.GetAttribute<int>("jamfactor", 0);
			def.MovecostID = groundElement.GetAttribute<int>("movecostid", 0);
			var colorStr = groundElement.GetAttribute<string>("minimapColor", null);
			def.MinimapColor = ColorFromString(colorStr);
			def.DustStrength = groundElement.GetAttribute<float>("duststrength", 0);
			// Without these attributes a ground has damage successor -1 and stays placeable.
			def.DamageSuccessor = groundElement.GetAttribute<int>("damageSuccessor", -1);
			def.BuilderPlaceable = groundElement.GetAttribute<bool>("placeable", true);

			return def;
		}

		/// <summary>
		/// Expects at least four comma-separated unsigned integers and packs them into one uint:
		/// the fourth value goes in the top byte, then the first, second and third. For example,
		/// "255,128,0,255" gives 0xFFFF8000. A null string or fewer than four parts throws, so
		/// every ground and street needs a minimapColor attribute.
		/// </summary>
		private uint ColorFromString(string colorString)
		{
			var splitted = colorString.Split(',');

			uint color = (uint.Parse(splitted[3]) << 24) | (uint.Parse(splitted[0]) << 16) |
			             (uint.Parse(splitted[1]) << 8) | uint.Parse(splitted[2]);
			return color;
		}

		public void LoadManifest(IGraphSerializer hexSetElement)
		{
			var texturePaths = new System.Collections.Generic.Dictionary<string, string>();

			foreach (var textureElement in hexSetElement.GetChildNodes("texture")) {
				// A later texture with the same name overwrites the earlier path.
				texturePaths[textureElement.GetAttribute<string>("name", null)] = textureElement.GetAttribute<string>("path", null);
			}

			foreach (var groundElement in hexSetElement.GetChildNodes("ground")) {
				string path = null;
				var baseTex = groundElement.GetAttribute<string>("basetex", null);
				// A basetex with no matching texture leaves the path null. A missing basetex
				// attribute passes null to ContainsKey, which throws.
				if (texturePaths.ContainsKey(baseTex)) {
					path = texturePaths[baseTex];
				}
				_groundDefs.AddDefinition(LoadSingleDefintion(groundElement, path));
			}

			foreach (var streetElement in hexSetElement.GetChildNodes("street")) {
				_streetDefs.AddDefinition(LoadSingleStreetDefinition(streetElement));
			}
		}

		private StreetDefinition LoadSingleStreetDefinition(IGraphSerializer streetElement)
		{
			var streetId = streetElement.GetAttribute<int>("streetid", 0);
			var name = streetElement.GetAttribute<string>("name", null);
			var colorStr = streetElement.GetAttribute<string>("minimapColor", null);
			var linkGroupId = streetElement.GetAttribute<int>("linkgroupid", 0);
			var movecostId = streetElement.GetAttribute<int>("movecostid", 0);

			return new StreetDefinition(streetId) {
				Name = name,
				LinkGroupId = linkGroupId,
				MinimapColor = ColorFromString(colorStr),
				MovecostID = movecostId,
				BuilderPlaceable = streetElement.GetAttribute<bool>("placeable", true)
			};
		}
	}
}
