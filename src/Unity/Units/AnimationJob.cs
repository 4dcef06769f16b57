/*
 * Base for unit animation jobs, which are driven through Start, Update, LateUpdate and Finish
 * until Done is set; InstaPlay by default just marks the job done.
 */
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
	public abstract class AnimationJob
    {
		public AnimationJob()
		{
			this.CanInstaPlay = false;
			this.Done = false;
		}

		public bool Done { get; set; }

		public abstract void Start(UnitController controller);

		public abstract void Update();

		public abstract void LateUpdate();

		public abstract void Finish();

		public virtual void InstaPlay()
		{
			this.Done = true;
		}

		public bool CanInstaPlay { get; set; }
	}
}
