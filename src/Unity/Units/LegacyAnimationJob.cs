/*
 * Caches the unit's legacy Animation, the controller's transform and a sound player for
 * subclasses, and switches animation culling for the length of a job.
 */
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
	public abstract class LegacyAnimationJob : AnimationJob
    {
		public LegacyAnimationJob(UnitController controller)
		{
		    GameObject gameObject = controller.GetUnitGameObject();		    
			this.transform = controller.transform;
            this.animation = gameObject.animation;
            // The sound player is looked up from the parent of the unit object, so it can sit on
            // that parent or any of its descendants.
            this.animationSoundPlayer = gameObject.transform.parent.GetComponentInChildren<AnimationSoundPlayer>();
		}

		public override void Start(UnitController controller)
		{
			if (this.animation != null)
			{
				// AlwaysAnimate keeps the clip running while the unit is off-screen; Finish
				// restores renderer-based culling.
				this.animation.cullingType = AnimationCullingType.AlwaysAnimate;
			}
		}

		public override void Finish()
		{
			if (this.animation != null)
			{
                this.animation.cullingType = AnimationCullingType.BasedOnRenderers;
			}
		}

		protected Animation animation { get; private set; }

		protected Transform transform { get; private set; }

		protected AnimationSoundPlayer animationSoundPlayer { get; private set; }
	}
}
