/*
 * Reads and writes hold-unit mission targets as "holdUnit" child nodes of a serializer graph. Each
 * node carries the shared base data, a "filter" child describing the unit filter and a "number"
 * attribute for how many units must be held. LoadTargets builds one target per node, and
 * SaveTarget writes one node per target in the same layout.
 */
using System.Collections.Generic;

using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    /// <summary>
    /// Serializes HoldUnit MissionTargets
    /// </summary>
    internal class HoldUnitLoader : MissionTargetLoader
    {
        #region Fields

        private const string FilterNodeName = "filter";
        private const string NodeName = "holdUnit";

        #endregion

        #region MissionGoalLoader Members

        /// <summary>
        /// Reads XML and casts it to HoldUnit mission goal objects.
        /// </summary>
        public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
        {
            LinkedList<MissionTarget> result = new LinkedList<MissionTarget>();
            foreach (var targetNode in serializer.GetChildNodes(NodeName))
            {
                // Targets are kept in document order.
                result.AddLast(LoadTarget(targetNode));
            }
            return result;
        }

        private MissionTarget LoadTarget(IGraphSerializer targetNode)
        {
            var target = new HoldUnit();
            InitializeBase(target, targetNode);

            target.UnitFilter = FilterFactory.CreateUnitFilter(targetNode.GetChildNode(FilterNodeName));

            // The count is converted to int; in XmlHelper a non-numeric value throws rather than
            // falling back.
            target.UnitsToHold = targetNode.GetAttribute<int>("number");
            return target;
        }

        /// <summary>
        /// Performs the proper save operation.
        /// </summary>
        public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
        {
            // Any other target type returns false and nothing is written.
            HoldUnit castedTarget = target as HoldUnit;
            if (castedTarget == null)
            {
                return false;
            }
            else
            {
                var node = serializer.CreateChildNode(NodeName);
                SaveBase(target, node);

                // The filter gets its own child node, matching the "filter" child that LoadTarget
                // reads back.
                var filterNode = node.CreateChildNode(FilterNodeName);
                FilterFactory.SaveIUnitFilter(filterNode, castedTarget.UnitFilter);

                node.SetAttribute("number", castedTarget.UnitsToHold);
                return true;
            }
        }

        #endregion
    }
}
