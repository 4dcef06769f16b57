/*
 * Reads and writes MightAfterRounds mission targets as "mightAfterRounds" child nodes. Base fields
 * go through the inherited InitializeBase and SaveBase, plus a roundLimit attribute.
 */
using GalsaNia.BW.Game.Core.Resources;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
	internal class MightAfterRoundsLoader : MissionTargetLoader
	{
		private const string NodeName = "mightAfterRounds";
		private const string RoundLimitAttributeName = "roundLimit";

		public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
		{
			// The linked list keeps the targets in node order.
			var LoadedTargets = new LinkedList<MissionTarget>();
			foreach (var targetNode in serializer.GetChildNodes(NodeName))
			{
				LoadedTargets.AddLast(LoadTarget(targetNode));
			}
			return LoadedTargets;
		}

		private MissionTarget LoadTarget(IGraphSerializer targetNode)
		{
			var target = new MightAfterRounds();
			InitializeBase(target, targetNode);

			// Without the attribute, RoundLimit keeps the value the MightAfterRounds constructor
			// gave it.
			if (targetNode.HasAttribute(RoundLimitAttributeName))
			{
				target.RoundLimit = targetNode.GetAttribute(RoundLimitAttributeName, 0);
			}

			return target;
		}

		/// <summary>
		/// Any other target type returns false without creating a node.
		/// </summary>
		public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
		{
			var simpleTarget = target as MightAfterRounds;
			if (simpleTarget == null)
			{
				return false;
			}
			var targetNode = serializer.CreateChildNode(NodeName);
			SaveBase(target, targetNode);
			targetNode.SetAttribute(RoundLimitAttributeName, simpleTarget.RoundLimit);
			return true;
		}
	}
}
