using UnityEngine;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Unity.Components;
namespace GalsaNia.BW.Game.Unity.Units
{
    /// <summary>
    /// AnimationJob that calls a callback.
    /// </summary>
    public class CallbackAnimationJob : AnimationJob
    {
        /// <summary>
        /// Delegate for an animation callback
        /// </summary>
        public delegate void AnimationCallback();

        /// <summary>
        /// Only for debug output
        /// </summary>
        string _name;

        /// <summary>
        /// Saves the animationCallback
        /// </summary>
        private AnimationCallback _callback;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackAnimationJob"/> class.
        /// </summary>
        /// <param name="callback">Callback AnimationCallback.</param>
        /// <param name="name">Name for debug output.</param>
        public CallbackAnimationJob(AnimationCallback callback, string name="")
        {
            _callback = callback;

            // Finishing only runs the callback, so the job can be skipped to its end at any time.
            this.CanInstaPlay = true;
            _name = name;
        }

        public override void Start(UnitController controller)
        {
            // Completes on start. The callback runs in this same call, and the job is Done before
            // the first Update.
            Finish();
        }


        /// <summary>
        /// InstaPlay by calling only the callback
        /// </summary>
        public override void InstaPlay()
        {
            Finish();
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public override void Update()
        {
        }

        public override void LateUpdate()
        {
        }

        /// <summary>
        /// Finishes the animtion and calls th callback.
        /// </summary>
        public override void Finish()
        {
			// A null callback is allowed; the job then only marks itself Done. The callback runs
			// before Done is set.
			if (_callback != null)
			    _callback();
            Done = true;
        }
    }
}
