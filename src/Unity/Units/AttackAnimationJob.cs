/*
 * Plays a unit's attack: Start fires every matching projectile launcher under the unit and starts
 * its attack clip. Update finishes the job once all fired launchers report done and the clip has
 * stopped.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Units
{
	public class AttackAnimationJob : LegacyAnimationJob
    {
		public AttackAnimationJob(UnitController ctrl, Vector3 targetPosition, string weaponType, float maxDeviation) : base(ctrl)
		{
			this._maxDeviation = maxDeviation;
			this._targetPosition = targetPosition;
			this._weaponType = weaponType;
			this._launchers = new List<ProjectileLauncher>();
		}

		public override void Start(UnitController controller)
		{
			base.Start(controller);
			this._start = this.transform.position;
			ProjectileLauncher[] componentsInChildren = this.transform.GetComponentsInChildren<ProjectileLauncher>();
			this._launchers.Clear();
			foreach (ProjectileLauncher projectileLauncher in componentsInChildren)
			{
				// A launcher fires when it names no weapon type or names exactly this job's weapon
				// type.
				if (projectileLauncher.useForWeaponType.Length <= 0 || !(this._weaponType != projectileLauncher.useForWeaponType))
				{
					if (this._maxDeviation > 0f)
					{
						// Each launcher gets its own random offset within a sphere of radius
						// maxDeviation, with y made non-negative so shots never aim below the
						// target; for maxDeviation 2, a sample of (0.4, -0.6, 0.2) becomes (0.8,
						// 1.2, 0.4).
						Vector3 vector = Random.insideUnitSphere * this._maxDeviation;
						if (vector.y < 0f)
						{
							vector.y *= -1f;
						}
						projectileLauncher.LaunchAt(this._targetPosition + vector);
					}
					else
					{
						projectileLauncher.LaunchAt(this._targetPosition);
					}
					this._launchers.Add(projectileLauncher);
				}
			}
			this._animationName = null;
			// The clip must be named after the animation's game object plus "@attack"; its sound
			// only plays when a sound player exists.
			if (this.animation && this.animation[this.animation.gameObject.name + "@attack"])
			{
				this._animationName = this.animation.gameObject.name + "@attack";
				this.animation.Play(this._animationName);
				if (this.animationSoundPlayer != null)
				{
					this.animationSoundPlayer.PlayAnimationSound(this.animation.GetClip(this._animationName), false);
				}
			}
		}

		public override void Update()
		{
			bool flag = true;
			// With no fired launchers the job waits only on the clip, and with no clip it waits
			// only on the launchers.
			if (this._launchers.Count > 0)
			{
				foreach (ProjectileLauncher projectileLauncher in this._launchers)
				{
					flag = (flag && projectileLauncher.Done);
				}
			}
			// A clip counts as running only if an attack clip was found in Start and is still
			// playing.
			bool flag2 = this.animation != null && this._animationName != null && this.animation.IsPlaying(this._animationName);
			flag = (flag && !flag2);
			if (flag)
			{
				this.Finish();
			}
		}

		public override void LateUpdate()
		{
		}

		public override void Finish()
		{
			this.Done = true;
		}

		private Vector3 _targetPosition;

		private Vector3 _start;

		private float _maxDeviation;

		private List<ProjectileLauncher> _launchers;

		private string _weaponType;

		private string _animationName;
	}
}
