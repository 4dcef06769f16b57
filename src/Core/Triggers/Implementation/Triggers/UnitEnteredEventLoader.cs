/*
 * Reads and writes a UnitEntered trigger event: an optional distance, a unit filter node and a
 * hexes node listing the hexes that count. Load returns null for other types and Save returns
 * false for other events, so a loader collection can ask each loader in turn. The hexes keep their
 * file order in a linked list.
 */
#region namespace imports
using System.Collections.Generic;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
#endregion

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
	internal class UnitEnteredEventLoader : ILoader<TriggerEvent>
	{
		#region ILoader<TriggerEvent> implementation

		public TriggerEvent Load(IGraphSerializer triggerNode)
		{
			string type = triggerNode.GetAttribute ("type", "");
			if (type != "UnitEntered") {
				return null;
			}

			UnitEnteredTriggerEvent triggerEvent = new UnitEnteredTriggerEvent ();
			// A missing distance loads as 0, which is the value that Save leaves unwritten.
			triggerEvent.Distance = triggerNode.GetAttribute ("distance", 0);

			var unitFilterNode = triggerNode.GetChildNode ("filter");
			// Without a filter node, UnitFilter keeps whatever the new event starts with.
			if (unitFilterNode != null) {
				triggerEvent.UnitFilter = FilterFactory.CreateUnitFilter (unitFilterNode);
			}

			var hexesNode = triggerNode.GetChildNode ("hexes");
			LinkedList<Hex> hexes = new LinkedList<Hex> ();
			if (hexesNode != null) {
				foreach (var node in hexesNode.GetChildNodes ("hex")) {
					hexes.AddLast (new Hex (node.GetAttribute ("x", 0),
					                        node.GetAttribute ("y", 0)));
				}
			}
			triggerEvent.ValidHexes = hexes;

			return triggerEvent;
		}

		public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
		{
			UnitEnteredTriggerEvent specificEvent = triggerEvent as UnitEnteredTriggerEvent;
			if (specificEvent != null) {
				triggerNode.SetAttribute ("type", "UnitEntered");
				// Only a positive distance is written, so a negative distance comes back as 0
				// after a save and load.
				if (specificEvent.Distance > 0) {
					triggerNode.SetAttribute ("distance", specificEvent.Distance);
				}

				// A filter node is created on every save, so Load always finds one to pass to
				// FilterFactory.
				var unitFilterNode = triggerNode.CreateChildNode ("filter");
				FilterFactory.SaveIUnitFilter (unitFilterNode, specificEvent.UnitFilter);

				var hexesNode = triggerNode.CreateChildNode ("hexes");
				foreach (var hex in specificEvent.ValidHexes) {
					var node = hexesNode.CreateChildNode ("hex");
					node.SetAttribute ("x", hex.X);
					node.SetAttribute ("y", hex.Y);
				}

				return true;
			}
			return false;
		}

		public TriggerEvent CreateNew()
		{
			return new UnitEnteredTriggerEvent ();
		}

		public string Name {
			get {
				return "Unit Entered";
			}
		}

		#endregion
	}
}
