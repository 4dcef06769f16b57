using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    /// <summary>
    /// Base class for the loader of mission targets.
    /// </summary>
    abstract class MissionTargetLoader : IMissionTargetLoader
    {
        private const string TeamAttributeName               = "team";
        private const string StateAttributeName              = "state";
        private const string IsWinningConditionAttributeName = "isWinningCondition";
        private const string NameAttributeName               = "name";
        private const string TextAttributeName               = "text";
        private const string IsPrimaryAttributeName          = "isPrimary";

        /// <summary>
        /// Loads mission targets.
        /// </summary>
        /// <param name="serializer">Serializer.</param>
        /// <returns>Enumerable of mission targets.</returns>
        public abstract IEnumerable<MissionTarget> LoadTargets(IGraphSerializer serializer);

        /// <summary>
        /// Saves the specified mission target.
        /// </summary>
        /// <param name="target">Mission target.</param>
        /// <param name="serializer">Serializer.</param>
        /// <returns>True, if serialization was successful.</returns>
        public abstract bool SaveTarget(MissionTarget target, IGraphSerializer serializer);

        /// <summary>
        /// Store the base mission target characteristics.
        /// </summary>
        /// <param name="target">Mission target.</param>
        /// <param name="serializer">Serializer.</param>
        protected void SaveBase(MissionTarget target, IGraphSerializer serializer)
        {
            // These four values are always written, even when they hold defaults. Name and text
            // are written only when they are not empty.
            serializer.SetAttribute(IsPrimaryAttributeName   , target.IsPrimary);
            serializer.SetAttribute(TeamAttributeName        , target.Team);
            serializer.SetAttribute(StateAttributeName       , target.State);
            serializer.SetAttribute(IsWinningConditionAttributeName, target.IsWinningCondition);

            // An empty name is not saved, so after loading it comes back as null, not as an empty
            // string.
            if (!string.IsNullOrEmpty(target.Name)) {
                serializer.SetAttribute(NameAttributeName, target.Name);
            }

            if (!string.IsNullOrEmpty(target.TextToken)) {
                serializer.SetAttribute(TextAttributeName, target.TextToken);
            }
        }

        /// <summary>
        /// Initializes the base mission target characteristics.
        /// </summary>
        /// <param name="target">Mission target</param>
        /// <param name="serializer">Serializer.</param>
        protected void InitializeBase(MissionTarget target, IGraphSerializer serializer)
        {
            // A missing isPrimary attribute loads as false.
            target.IsPrimary = serializer.GetAttribute<bool>(IsPrimaryAttributeName, false);

            // Team is set only if the attribute is there. Otherwise the target keeps the value it
            // already had.
            if (serializer.HasAttribute(TeamAttributeName)) {
                target.Team = serializer.GetAttribute<int>(TeamAttributeName, 0);
            }

            // A missing state attribute loads as Hidden.
            target.State     = serializer.GetAttribute<MissionTarget.MissionState>(StateAttributeName, MissionTarget.MissionState.Hidden);

            // The presence check matters for MightAfterRounds, whose constructor sets
            // IsWinningCondition to true. Without the check, a missing attribute would reset it to
            // false.
            if (serializer.HasAttribute(IsWinningConditionAttributeName)) {
                target.IsWinningCondition = serializer.GetAttribute<bool>(IsWinningConditionAttributeName, false);
            }

            target.Name      = serializer.GetAttribute(NameAttributeName, (string)null);
            target.TextToken = serializer.GetAttribute(TextAttributeName, (string)null);
        }
    }
}
