/*
 * A map object that also records a unit template name, stored in the "unittype" attribute, and
 * that expires after two turns by default.
 */
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.MapObjects
{
    public class Wreck : MapObject
    {
        public string UnitTemplateName
        {
            get;
            private set;
        }

        public Wreck(MapObjectManager mapObjectManager, MapObjectTemplate template)
            : base(mapObjectManager, template)
        {
            // Both constructors set LifeTime to 2 after the base constructor has copied the
            // template's value, so the template lifetime is overridden and the wreck is removed on
            // the second TurnStarted call.
            LifeTime = 2;
        }
        public Wreck(MapObjectManager mapObjectManager, MapObjectTemplate mapObjectTemplate, string unitTemplateName)
            : base(mapObjectManager, mapObjectTemplate)
        {
            UnitTemplateName = unitTemplateName;
            LifeTime = 2;
        }

        internal override void Serialize(IGraphSerializer objectNode)
        {
            base.Serialize(objectNode);
            // Written into the same node after the base attributes.
            objectNode.SetAttribute("unittype", UnitTemplateName);
        }

        internal override void Deserialize(IGraphSerializer objectNode)
        {
            base.Deserialize(objectNode);
            // A missing attribute yields an empty name, not null.
            UnitTemplateName = objectNode.GetAttribute<string>("unittype", "");
        }
    }
}
