/*
 * Animation job that swaps a unit for its wreck in one step. Start shows the direct children
 * tagged Wreck and hides those tagged Unit, and the job finishes on its first update.
 */
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
    public class ExplodeAnimationJob : AnimationJob
    {
        private Transform transform;

        public ExplodeAnimationJob(Transform transform)
        {
            this.transform = transform;
        }

        public override void Start(UnitController controller)
        {
            // Checks only direct children; children with no tag or another tag keep their state.
            foreach (Transform child in transform)
            {
                if (child.gameObject.CompareTag("Wreck"))
                {
                    child.gameObject.SetActive(true);
                }
                else if (child.gameObject.CompareTag("Unit"))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        public override void Update()
        {
            if (Done == false)
            {
                Finish();
            }
        }

        public override void LateUpdate()
        {
        }

        public override void Finish()
        {
            Done = true;
        }
    }
}
