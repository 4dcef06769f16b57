using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Unity.Units;
using UnityEngine;
using Logger=GalsaNia.BW.Game.Core.Utils.Logger;

namespace GalsaNia.BW.Game.Unity.Components
{
    //A job that changes the position of a transform immediately.
    public class PositionJob : AnimationJob
    {
        private Transform _transform;
        private Vector3 _pos;

        public PositionJob(Transform trx, Vector3 position)
        {
            _pos = position;
            _transform = trx;
            // Start, InstaPlay and Finish all make the same jump, so the job can be skipped at any
            // point.
            CanInstaPlay = true;
            Done = false;
        }

        public override void Start(UnitController controller)
        {
            // There is no animation, so the position is set and the job is done within Start.
            Finish();
        }

        public override void InstaPlay()
        {
            Finish();
        }

        public override void Update()
        {

        }

        public override void LateUpdate()
        {
        }

        public override void Finish()
        {
            _transform.position = _pos;
            Done = true;
        }
    }

    /// <summary>
    /// A job that synchronizes a set of characters, meaning that they don't all start animating at the same time, but only 
    /// as soon as they are literally ready to start, then they wait on all others.
    /// </summary>
    public class SyncJob : AnimationJob
    {
        private UnitController _executer;
        private List<UnitController> _awaitingStart;

        public SyncJob(params UnitController[] toSync)
        {
            _awaitingStart = new List<UnitController>(toSync);
        }

        public override void Start(UnitController controller)
        {
            _executer = controller;
            // List.Remove drops only the first match, so a controller listed twice must call Start
            // twice. An unlisted one changes nothing.
            _awaitingStart.Remove(controller);
            // Done only after the last listed controller has started. An empty toSync finishes on
            // the first Start.
            if (!_awaitingStart.Any())
            {
                Logger.Log("Sync concludes!", LogLevel.Log);
                Done = true;
            }
        }

        public override void Update()
        {

        }

        public override void LateUpdate()
        {
        }

        /// <summary>
        /// Does nothing, so Done only becomes true through Start.
        /// </summary>
        public override void Finish()
        {
        }
    }
}
