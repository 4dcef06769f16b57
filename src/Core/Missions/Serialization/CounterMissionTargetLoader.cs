/*
 * Reads and writes counter mission targets as "counter" child nodes. Shared target fields go
 * through InitializeBase and SaveBase, plus a variable name and a target number. Missing
 * attributes load as an empty variable name and target 0.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    class CounterMissionTargetLoader : MissionTargetLoader
    {
        const string NodeName = "counter";

        public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
        {
            LinkedList<MissionTarget> result = new LinkedList<MissionTarget>();

            // Targets are returned in the order GetChildNodes yields the nodes.
            foreach (IGraphSerializer targetNode in serializer.GetChildNodes(NodeName))
            {
                result.AddLast(LoadTarget(targetNode));
            }

            return result;
        }

        MissionTarget LoadTarget(IGraphSerializer targetNode)
        {
            CounterMissionTarget result = new CounterMissionTarget();
            InitializeBase(result, targetNode);
            result.VariableName = targetNode.GetAttribute("variable", "");
            result.TargetNumber = targetNode.GetAttribute<int>("target", 0);
            return result;
        }

        /// <summary>
        /// Returns false without writing anything for targets that are not CounterMissionTarget,
        /// and true once the node is written.
        /// </summary>
        public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
        {
            CounterMissionTarget ct = target as CounterMissionTarget;
            if (ct == null)
                return false;

            IGraphSerializer newNode = serializer.CreateChildNode(NodeName);
            SaveBase(target, newNode);

            newNode.SetAttribute("variable", ct.VariableName);
            newNode.SetAttribute("target", ct.TargetNumber);
            
            return true;
        }
    }
}
