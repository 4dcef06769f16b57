/*
 * Animation job that finishes when a code job queued on its unit runs. Start queues Finish on the
 * unit given to the constructor, and Finish sets Done. Update and LateUpdate do nothing.
 */
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
    public class WaitForUnitAnimationJob : AnimationJob
    {
        private readonly UnitController _unit;

        public WaitForUnitAnimationJob(UnitController unit)
        {
            _unit = unit;
        }

        #region AnimationJob Members

        public override void Start(UnitController controller)
        {
            // Queues the job on the constructor's unit, not on the controller passed to Start.
            _unit.AddCodeJob(Finish);
        }

        public override void Update()
        {
            
        }

        public override void LateUpdate()
        {
        }

        public override void Finish()
        {
            Done = true;
        }

        #endregion
    }
}
