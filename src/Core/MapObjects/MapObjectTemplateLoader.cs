/*
 * Reads the "mapobject" children of a manifest node and turns each one into a MapObjectTemplate,
 * which is added to the MapObjectTemplates collection passed to the constructor. For each element,
 * the blocked and listener hex coordinates are collected into sets, the include and exclude tags
 * and the enter and leave action lists are loaded, and scalar attributes are read with fixed
 * defaults. The shared collection is the only state, so every LoadManifest call adds to whatever
 * templates it already holds.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.MapObjects
{
    public class MapObjectTemplateLoader : IManifestLoader
    {
        MapObjectTemplates _templates;

        public MapObjectTemplateLoader(MapObjectTemplates templates)
        {
            _templates = templates;
        }

        public void LoadManifest(IGraphSerializer mapobjectsElement)
        {
            // Templates are built and added one at a time in document order.
            foreach (var mapobjectElement in mapobjectsElement.GetChildNodes("mapobject"))
            {
                _templates.AddTemplate(LoadMapObjectTemplate(mapobjectElement));
            }
        }

        private MapObjectTemplate LoadMapObjectTemplate(IGraphSerializer mapobjectElement)
        {
            MapObjectTemplate mot = new MapObjectTemplate();

            var bhexes = new HashSet<Hex>();
            var blockedhexElements = mapobjectElement.GetChildNodes("blockedhex");
            foreach (var blockedhexElement in blockedhexElements)
            {
                // A missing x or y reads as 0, so a "blockedhex" element with neither attribute
                // becomes hex (0,0).
                var x = blockedhexElement.GetAttribute<int>("x", 0);
                var y = blockedhexElement.GetAttribute<int>("y", 0);
                bhexes.Add(new Hex(x, y));
            }
            mot.BlockedHexes = bhexes;

            {
                // Listener hexes follow the same rules as blocked hexes but come from
                // "listenerhex" children.
                var lhexes = new HashSet<Hex>();
                var listenerhexElements = mapobjectElement.GetChildNodes("listenerhex");
                foreach (var listenerhexElement in listenerhexElements)
                {
                    var x = listenerhexElement.GetAttribute<int>("x", 0);
                    var y = listenerhexElement.GetAttribute<int>("y", 0);
                    lhexes.Add(new Hex(x, y));
                }
                mot.ListenerHexes = lhexes;
            }

            mot.IncludeTags = GalsaNia.BW.Game.Core.Units.TagCollection.LoadTags(mapobjectElement, "include_for", false);
            mot.ExcludeTags = GalsaNia.BW.Game.Core.Units.TagCollection.LoadTags(mapobjectElement, "exclude_for", false);

            // The "onenter/action" and "onleave/action" paths select the action nodes nested under
            // those two elements.
            mot.EnterActions = ActionFactory.FromXml(mapobjectElement.GetChildNodes("onenter/action"), true);
            mot.LeaveActions = ActionFactory.FromXml(mapobjectElement.GetChildNodes("onleave/action"), true);
            mot.Name = mapobjectElement.GetAttribute<string>("name", null);
            // DisplayName falls back to Name when "displayname" is absent, so both are null only
            // when "name" is missing too.
            mot.DisplayName = mapobjectElement.GetAttribute<string>("displayname", null) ?? mot.Name;
            // Lifetime and movecost default to -1 when their attributes are absent.
            mot.LifeTime = mapobjectElement.GetAttribute<int>("lifetime", -1);
            mot.MovecostID = mapobjectElement.GetAttribute<int>("movecost", -1);
            // A missing followup yields an empty string, while a missing category yields null.
            mot.FollowUp = mapobjectElement.GetAttribute("followup", "");
            mot.Category = mapobjectElement.GetAttribute("category", null);
            // Templates are placeable unless the element sets placeable to false.
            mot.BuilderPlaceable = mapobjectElement.GetAttribute<bool>("placeable", true);
            mot.InfoText = mapobjectElement.GetAttribute<bool>("infotext", false);
            mot.ShouldBeHighlighted = mapobjectElement.GetAttribute<bool>("shouldBeHighlighted", false);

            return mot;
        }
    }
}
