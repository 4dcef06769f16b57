/*
 * Reads and writes might-threshold mission targets as "mightThreshold" child nodes holding the
 * shared base data and an optional "threshold" attribute. Loading produces one target per node in
 * document order. Saving appends one node per target and always writes the threshold, so a saved
 * target loads back with the same value.
 */
using System.Collections.Generic;

using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Missions.Serialization;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    /// <summary>
    /// Serializes MightThreshold MissionTarget objects.
    /// </summary>
    internal class MightThresholdLoader : MissionTargetLoader
    {
        #region Fields

        private const string RootNodeName = "mightThreshold";
        private const string ThresholdAttributeName = "threshold";

        #endregion

        #region MissionTargetLoader Members

        /// <summary>
        /// Reads XML and casts it to MightThreshold mission goal objects.
        /// </summary>
        public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
        {
            LinkedList<MissionTarget> result = new LinkedList<MissionTarget>();
            foreach (var targetNode in serializer.GetChildNodes(RootNodeName))
            {
                result.AddLast(LoadTarget(targetNode));
            }
            return result;
        }

        /// <summary>
        /// Reads XML and casts it to a MightThreshold mission goal object.
        /// </summary>
        private MissionTarget LoadTarget(IGraphSerializer serializer)
        {
            var target = new MightThreshold();
            InitializeBase(target, serializer);

            // Without the attribute the target keeps whatever Threshold value a new MightThreshold
            // starts with, instead of a forced zero.
            if (serializer.HasAttribute(ThresholdAttributeName))
            {
                target.Threshold = serializer.GetAttribute<double>(ThresholdAttributeName);
            }

            return target;
        }

        /// <summary>
        /// Performs the necessary save operation.
        /// </summary>
        public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
        {
            // Any other target type returns false and writes nothing, so the caller can tell this
            // loader did not apply.
            MightThreshold casted = target as MightThreshold;
            if (casted == null)
            {
                return false;
            }
            else
            {
                var node = serializer.CreateChildNode(RootNodeName);
                SaveBase(target, node);
                node.SetAttribute(ThresholdAttributeName, casted.Threshold);
                return true;
            }
        }

        #endregion
    }
}
