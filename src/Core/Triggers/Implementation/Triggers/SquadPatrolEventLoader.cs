/*
 * Reads and writes a SquadPatrol trigger event as a node with squad, loop, distance and index
 * attributes and a hexes child holding one hex node per patrol point, in order. Load returns null
 * for other types and Save returns false for other events, so a loader collection can try the next
 * loader.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
	internal class SquadPatrolEventLoader : ILoader<TriggerEvent>
	{
		public TriggerEvent Load(IGraphSerializer triggerNode)
		{
			if (triggerNode.GetAttribute("type", "") != "SquadPatrol")
			{
				return null;
			}

			var triggerEvent = new SquadPatrolTriggerEvent();
			triggerEvent.SquadName = triggerNode.GetAttribute("squad", "");
			triggerEvent.Loop = triggerNode.GetAttribute("loop", false);
			// A missing distance keeps the value the new event starts with.
			triggerEvent.Distance = triggerNode.GetAttribute("distance", triggerEvent.Distance);
			// The index is saved and read back with the route, so the event's place along it
			// survives a save.
			triggerEvent.CurrentIndex = triggerNode.GetAttribute("index", 0);

			// Always a list, empty when there is no hexes node.
			var hexes = new List<Hex>();
			var hexesNode = triggerNode.GetChildNode("hexes");
			if (hexesNode != null)
			{
				foreach (var node in hexesNode.GetChildNodes("hex"))
				{
					hexes.Add(new Hex(node.GetAttribute("x", 0), node.GetAttribute("y", 0)));
				}
			}
			triggerEvent.PatrolHexes = hexes;

			return triggerEvent;
		}

		public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
		{
			var patrol = triggerEvent as SquadPatrolTriggerEvent;
			if (patrol == null)
			{
				return false;
			}

			triggerNode.SetAttribute("type", "SquadPatrol");
			// A null squad name is written as an empty string, which is also what Load gives for a
			// missing attribute.
			triggerNode.SetAttribute("squad", patrol.SquadName ?? "");
			triggerNode.SetAttribute("loop", patrol.Loop);
			triggerNode.SetAttribute("distance", patrol.Distance);
			triggerNode.SetAttribute("index", patrol.CurrentIndex);

			var hexesNode = triggerNode.CreateChildNode("hexes");
			foreach (var hex in patrol.PatrolHexes)
			{
				var node = hexesNode.CreateChildNode("hex");
				node.SetAttribute("x", hex.X);
				node.SetAttribute("y", hex.Y);
			}
			return true;
		}

		public TriggerEvent CreateNew()
		{
			// The route starts as an empty list rather than null, which matches what Load gives
			// when there is no hexes node.
			return new SquadPatrolTriggerEvent { PatrolHexes = new List<Hex>() };
		}

		public string Name
		{
			get { return "Squad Patrol"; }
		}
	}
}
