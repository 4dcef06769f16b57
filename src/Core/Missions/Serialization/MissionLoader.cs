/*
 * Reads and writes a mission's targets and badges through an IGraphSerializer. Targets go through
 * a fixed list of IMissionTargetLoader instances: loading asks every loader for the targets it
 * finds under the "targets" node, while saving offers each target to the loaders in turn until one
 * accepts it. Badges are written under a "badges" node only when active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions.Serialization
{
    class MissionLoader
    {
        const string TargetsNodeName = "targets";
        readonly IEnumerable<IMissionTargetLoader> _targetLoaders;
        readonly Mission _subject;

        public MissionLoader(Mission subject)
        {
            _subject = subject;
            _targetLoaders = new IMissionTargetLoader[]{
                new ConquerUnitLoader(),
                new MightAfterRoundsLoader(), 
                new MightThresholdLoader(), 
                new SimpleMissionTargetLoader(),
                new CounterMissionTargetLoader(),
                new HoldUnitLoader()
            };
        }

        /// <summary>
        /// Clears the mission first, so a null serializer leaves it empty. Every loader is given
        /// the same targets node; targets are added grouped by loader, in loader order. Badges are
        /// activated only when a badges node exists.
        /// </summary>
        public void InitializeMission(IGraphSerializer serializer)
        {
            _subject.Clear();

            if (serializer == null)
                return;

            foreach (var uniteOp in _targetLoaders.SelectMany(each => each.LoadTargets(serializer.GetChildNode(TargetsNodeName))))
            {
                _subject.AddMissionTarget(uniteOp);
            }
            var badgeNode = serializer.GetChildNode("badges");
            if (badgeNode != null)
            {
                _subject.Badges.Active = true;
                _subject.Badges.Load(badgeNode);
            }
        }

        public void SaveMission(IGraphSerializer serializer)
        {
            var targetsNode = serializer.CreateChildNode(TargetsNodeName);
            // Any stops at the first loader whose SaveTarget returns true, so that loader alone
            // writes the target. A target no loader accepts throws, after the targets before it
            // were already written.
            foreach (var eachTarget in _subject.MissionTargets.Where(eachTarget => !_targetLoaders.Any(eachLoader => eachLoader.SaveTarget(eachTarget, targetsNode))))
                throw new Exception("No Loader found for " + eachTarget);

            if (_subject.Badges.Active)
            {
                _subject.Badges.Save(serializer.CreateChildNode("badges"));
            }
        }
    }
}
