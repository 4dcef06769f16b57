/*
 * Animation job that plays one named legacy animation clip at a given speed from a given
 * normalized time, and is done once the clip stops playing. InstaPlay jumps straight to the clip's
 * end pose by sampling it at normalized time 1. Start ends the job at once when there is no
 * animation component or no clip of that name. Update keeps the job running until the clip is no
 * longer playing.
 */
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
    public class SpecialAnimationJob : LegacyAnimationJob
    {
        private string _animationName;
        private float _speed;
        private float _normalizedTime;

        public SpecialAnimationJob(UnitController ctrl, string animationName, float speed, float normalizedTime) : base(ctrl)
        {
            _animationName = animationName;
            _speed = speed;
            _normalizedTime = normalizedTime;
        }

        public override void InstaPlay()
        {
            if (animation != null && animation[_animationName])
            {
                Logger.Log("Instaplay " + _animationName);
                animation[_animationName].enabled = true;
                animation[_animationName].normalizedTime = 1f;
                animation[_animationName].weight = 1f;
                animation.Sample();
                // The clip is sampled once while enabled at full weight and then disabled, so its
                // end pose is applied without the clip continuing to play.
                animation[_animationName].enabled = false;
            }
            Done = true;
        }

        public override void Start(UnitController controller  )
        {
            base.Start( controller );
            Logger.Log( "Start special animation");
            if (animation != null && animation[_animationName])
            {
                Logger.Log("Start playing " + _animationName);
                animation.Play(_animationName);
                // Speed and start time are set after Play, on the state that was just started; the
                // sound player is told whether the speed is negative.
                animation[_animationName].speed = _speed;
                animation[_animationName].normalizedTime = _normalizedTime;
                if (animationSoundPlayer != null)
                {
                    animationSoundPlayer.PlayAnimationSound(animation.GetClip(_animationName), _speed < 0f);
                }
            }
            else
            {
                Done = true;
            }
        }

        public override void Update()
        {
            if (Done)
            {
                return;
            }
            // Without an animation component, the job finishes on its first update.
            if (animation != null)
            {
                if (!animation.IsPlaying(_animationName))
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        public override void LateUpdate()
        {
        }


        public override void Finish()
        {
            Logger.Log("Finish " + _animationName);
            Done = true;
        }
    }
}
