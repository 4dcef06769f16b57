using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    /// <summary>
    /// Loads and saves the mission targets of one kind.
    /// </summary>
    internal interface IMissionTargetLoader
    {
        IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer);

        /// <summary>
        /// False for a target of a kind this loader doesn't handle.
        /// </summary>
        bool SaveTarget(MissionTarget target, IGraphSerializer serializer);
    }
}
