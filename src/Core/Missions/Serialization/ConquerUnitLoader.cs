/*
 * Reads and writes conquer-unit mission targets in a serialized graph: each "conquerUnit" child
 * node becomes one ConquerUnit with its base fields, a unit filter, the "number" attribute and two
 * lists of unit ids. LoadTargets gathers every such node, and SaveTarget writes the same layout
 * back, so node and attribute names must stay identical on both sides.
 */
using System;
using System.Collections.Generic;

using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;


namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    class ConquerUnitLoader : MissionTargetLoader
    {
        private const string FilterNodeName = "filter";
        private const string NodeName = "conquerUnit";

        // base target
        public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
        {
            LinkedList<MissionTarget> list = new LinkedList<MissionTarget>();
            // Children are loaded in document order; when there is no such node the result is an
            // empty list.
            foreach (IGraphSerializer targetNode in serializer.GetChildNodes(NodeName))
            {
                list.AddLast(LoadTarget(targetNode));
            }
            return list;
        }

        private MissionTarget LoadTarget(IGraphSerializer targetNode)
        {
            ConquerUnit target = new ConquerUnit();
            InitializeBase(target, targetNode);

            target.UnitFilter = FilterFactory.CreateUnitFilter(targetNode.GetChildNode(FilterNodeName));
            target.UnitsToConquerZeroMeansAll = targetNode.GetAttribute<int>("number");

            IGraphSerializer conqueredNode = targetNode.GetChildNode("conquered");
            // The id lists are replaced only when their node is present; when a node is missing,
            // the target keeps whatever its constructor put there. Save always writes both nodes,
            // so a saved empty list loads back as an empty list.
            if (conqueredNode != null)
            {
                target.Conquered.Clear();
                foreach (IGraphSerializer conqueredEntryNode in conqueredNode.GetChildNodes("id"))
                {
                    target.Conquered.Add(conqueredEntryNode.GetAttribute<int>("value"));
                }
            }
            IGraphSerializer conquerableeNode = targetNode.GetChildNode("conquerable");
            if (conquerableeNode != null)
            {
                target.Conquerable.Clear();
                foreach (IGraphSerializer conquerableEntryNode in conquerableeNode.GetChildNodes("id"))
                {
                    target.Conquerable.Add(conquerableEntryNode.GetAttribute<int>("value"));
                }
            }

            return target;
        }

        public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
        {
            ConquerUnit conquerTarget = target as ConquerUnit;
            // Any other target type is declined with false, and nothing is written.
            if (conquerTarget == null) { return false; }

            IGraphSerializer targetNode = serializer.CreateChildNode(NodeName);
            SaveBase(target, targetNode);

            IGraphSerializer unitFilterNode = targetNode.CreateChildNode(FilterNodeName);
            FilterFactory.SaveIUnitFilter(unitFilterNode, conquerTarget.UnitFilter);
            targetNode.SetAttribute("number", conquerTarget.UnitsToConquerZeroMeansAll);

            IGraphSerializer conqueredNode = targetNode.CreateChildNode("conquered");
            (conquerTarget.Conquered as List<int>).Sort();
            foreach (int id in conquerTarget.Conquered)
            {
                IGraphSerializer conqueredEntryNode = conqueredNode.CreateChildNode("id");
                conqueredEntryNode.SetAttribute("value", id);
            }

            IGraphSerializer conquerableNode = targetNode.CreateChildNode("conquerable");
            foreach (int id in conquerTarget.Conquerable)
            {
                IGraphSerializer conquerableEntryNode = conquerableNode.CreateChildNode("id");
                conquerableEntryNode.SetAttribute("value", id);
            }

            return true;
        }
    }
}
