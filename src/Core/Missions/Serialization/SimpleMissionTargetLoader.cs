/*
 * Reads and writes SimpleMissionTarget objects as "target" child nodes, which carry only the base
 * fields handled by InitializeBase and SaveBase.
 */
using GalsaNia.BW.Game.Core.Resources;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
	internal class SimpleMissionTargetLoader : MissionTargetLoader
	{
		private const string NodeName = "target";

		public override IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer)
		{
			var LoadedTargets = new LinkedList<MissionTarget>();
			foreach (var targetNode in serializer.GetChildNodes(NodeName))
			{
				LoadedTargets.AddLast(LoadTarget(targetNode));
			}
			return LoadedTargets;
		}

		private MissionTarget LoadTarget(IGraphSerializer targetNode)
		{
			var target = new SimpleMissionTarget();
			InitializeBase(target, targetNode);
			return target;
		}

		/// <summary>
		/// The "as" check also accepts subclasses of SimpleMissionTarget, which are then saved with
		/// base fields only. Other types return false and write nothing.
		/// </summary>
		public override bool SaveTarget(MissionTarget target, IGraphSerializer serializer)
		{
			var simpleTarget = target as SimpleMissionTarget;
			if (simpleTarget == null)
			{
				return false;
			}
			var targetNode = serializer.CreateChildNode(NodeName);
			SaveBase(target, targetNode);
			return true;
		}
	}
}
