/*
 * Trigger action that writes one street id into the map's street layer for each target hex. It
 * then broadcasts the map changes once. RegisterWithGame must run before Execute, since it
 * supplies the game whose map is changed. The loader stores the action as a type tag, a street id
 * attribute and a "hexes" child. That child holds one "hex" node with x and y attributes per
 * target.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.AI;
using System;

namespace GalsaNia.BW.Game.Core.Actions
{
    /// <summary>
    /// This action sets the street type of the target hexes on the map to the given street id.
    /// </summary>
    public class SetStreet : Triggers.Action
    {
        private GameInstance _game;
        private List<Hex> _targetHexes;
        private int _streetId;

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _game = game;
        }

        public SetStreet()
        {
            _targetHexes = new List<Hex>();
        }

        public IEnumerable<Hex> TargetHexes
        {
            get { return _targetHexes; }
            // A List<Hex> value is kept as the same instance, so later changes made through it
            // affect this action. Any other sequence is copied into a new list. A null value
            // throws from the List constructor.
            set { _targetHexes = (value as List<Hex>) ?? new List<Hex>(value); }
        }

        public int StreetId
        {
            get { return _streetId; }
            set { _streetId = value; }
        }

        public override void Execute(IEventContext e)
        {
            foreach (Hex hex in _targetHexes)
            {
                // Each hex is overwritten with the same id. An empty list changes nothing but
                // still broadcasts.
                _game.Map.Streets[hex] = _streetId;
            }
            // The broadcast comes once, after all writes, rather than once per hex.
            _game.Map.BroadcastChanges();
        }

    }

    public class SetStreetLoader : ILoader<Triggers.Action>
    {
        private const string KeyHexY = "y";
        private const string KeyHexCollection = "hexes";
        private const string KeyType = "type";
        /// <summary>
        /// Load and Save both use this tag, so data written by Save is read back by Load.
        /// </summary>
        private const string ValueType = "SpawnStreet";
        private const string KeyStreetId = "streetId";
        private const string KeyHexElement = "hex";
        private const string KeyHexX = "x";

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute(KeyType, "") != ValueType)
            {
                return null;
            }
            // A missing streetId or x/y attribute reads as 0. The Select result is not a
            // List<Hex>, so the TargetHexes setter copies it at once, and the hex nodes are read
            // during Load.
            SetStreet street = new SetStreet
            {
                StreetId = serializer.GetAttribute(KeyStreetId, 0),
                TargetHexes = serializer.GetChildNode(KeyHexCollection).GetChildNodes(KeyHexElement).Select(each => new Hex(each.GetAttribute(KeyHexX, 0), each.GetAttribute(KeyHexY, 0)))
            };
            return street;
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            SetStreet trigger = item as SetStreet;
            if (trigger == null)
            {
                return false;
            }

            serializer.SetAttribute(KeyType, ValueType);
            serializer.SetAttribute(KeyStreetId, trigger.StreetId);
            // The container is written even for no hexes. Example: targets (1,2) and (3,4) give
            // two "hex" children with x=1 y=2 and x=3 y=4.
            IGraphSerializer hexContainer = serializer.CreateChildNode(KeyHexCollection);           
            foreach (Hex hex in trigger.TargetHexes)
            {
                IGraphSerializer hexSerializer = hexContainer.CreateChildNode(KeyHexElement);
                hexSerializer.SetAttribute(KeyHexX, hex.X);
                hexSerializer.SetAttribute(KeyHexY, hex.Y);
            }
            return true;
        }

        public Triggers.Action CreateNew()
        {
            return new SetStreet();
        }

        public string Name
        {
            get { return "Set street type"; }
        }
    }
}
