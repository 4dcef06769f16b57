/*
 * Loads and saves SpawnMapObject trigger actions as serializer attributes: the target hex's
 * coordinates, a template name and a facing direction. The key constants are used by both Load and
 * Save, so both sides write and read the same attribute names.
 */
using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    internal class SpawnMapObjectLoader : ILoader<Action>
    {
        private const string KeyType = "type";
        private const string ValueType = "SpawnMapObject";

        private const string KeyX = "x";
        private const string KeyY = "y";
        private const string KeyTemplateName = "templatename";
        private const string KeyDirection = "direction";

        /// <summary>
        /// Returns null unless type is SpawnMapObject. Missing attributes give hex (0, 0), an empty
        /// template name and North.
        /// </summary>
        public Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute(KeyType, "") != ValueType)
                return null;

            return new SpawnMapObject()
            {
                TargetHex = new Hex(serializer.GetAttribute(KeyX, 0), serializer.GetAttribute(KeyY, 0)),
                TemplateName = serializer.GetAttribute(KeyTemplateName, ""),
                Direction = serializer.GetAttribute(KeyDirection, SegmentDirection.North)
            };
        }

        /// <summary>
        /// Writes nothing and returns false when the action is not a SpawnMapObject.
        /// </summary>
        public bool Save(Action item, IGraphSerializer serializer)
        {
            var action = item as SpawnMapObject;

            if (action == null)
                return false;

            serializer.SetAttribute(KeyType, ValueType);
            serializer.SetAttribute(KeyX, action.TargetHex.X);
            serializer.SetAttribute(KeyY, action.TargetHex.Y);
            serializer.SetAttribute(KeyTemplateName, action.TemplateName);
            serializer.SetAttribute(KeyDirection, action.Direction);

            return true;
        }

        public Action CreateNew()
        {
            return new SpawnMapObject();
        }

        public string Name
        {
            get { return "Spawn map object"; }
        }
    }
}
