/*
 * Converts RemoveMapObject actions to and from serializer nodes. The node's "type" attribute is
 * "RemoveMapObject", and each target is a "mapObject" child holding x, y and template. Load
 * returns null for any other type. Save returns false for any other action class. Children with a
 * missing or negative coordinate, or no template, are logged and skipped while the rest are kept.
 * An action saved with no targets loads back with an empty list, which RemoveMapObject treats like
 * null: it removes the map object from the event context instead.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class RemoveMapObjectActionLoader : ILoader<Triggers.Action>
    {
        /// <summary>
        /// Load
        /// </summary>
        /// <param name="serializer">The  enriched xml node</param>
        /// <returns>A RemoveMapObject action or null if this entry does not fit.</returns>
        public Triggers.Action Load(IGraphSerializer serializer)
        {
            string type = serializer.GetAttribute("type", "");
            if (type == "RemoveMapObject")
            {
                RemoveMapObject action = new RemoveMapObject();
                // The list is created even when there are no child nodes, so a loaded action never
                // has a null list.
                action.MapObjects = new List<MapObjectToRemove>();
                foreach (var data in serializer.GetChildNodes("mapObject"))
                {
                    MapObjectToRemove x = new MapObjectToRemove();

                    // The -1 default marks a missing attribute, and the < 0 check also rejects
                    // negative values written in the data, so 0 is a valid coordinate.
                    int mx = data.GetAttribute<int>("x", -1);
                    if (mx < 0)
                    {
                        Logger.Log("x not set", LogLevel.Error);
                        continue; // Skip invalid object
                    }
                    x.x = mx;

                    int my = data.GetAttribute<int>("y", -1);
                    if (my < 0)
                    {
                        Logger.Log("y not set", LogLevel.Error);
                        continue; // Skip invalid object
                    }
                    x.y = my;

                    string template = data.GetAttribute<string>("template", ""); ;
                    // Rejects a missing template and an explicitly empty one alike.
                    if (string.IsNullOrEmpty(template))
                    {
                        Logger.Log("template not set", LogLevel.Error);
                        continue; // Skip invalid object
                    }
                    x.template = template;

                    action.MapObjects.Add(x);
                }
                return action;
            }

            return null;
        }

        public bool Save(Triggers.Action action, IGraphSerializer serializer)
        {
            RemoveMapObject rmMapObject = action as RemoveMapObject;
            if (rmMapObject != null)
            {
                serializer.SetAttribute("type", "RemoveMapObject");
                // With a null or empty list only the type attribute is written, and the action
                // still counts as saved.
                if (rmMapObject.MapObjects != null && rmMapObject.MapObjects.Count > 0)
                {
                    foreach (MapObjectToRemove x in rmMapObject.MapObjects)
                    {
                        IGraphSerializer mapObject = serializer.CreateChildNode("mapObject");
                        mapObject.SetAttribute("x", x.x);
                        mapObject.SetAttribute("y", x.y);
                        mapObject.SetAttribute("template", x.template);
                    }                   
                }
                return true;
            }
            return false;
        }

        public Triggers.Action CreateNew()
        {
            return new RemoveMapObject();
        }

        public string Name
        {
            get { return "RemoveMapObject"; }
        }
    }
}
