/*
 * Plays the sound mapped to an animation clip through a single AudioSource on this GameObject,
 * which Awake adds if none exists. PlayAnimationSound finds the entry, takes the reverse clip when
 * asked and present, sets the volume from the SFX_Movement category and starts after the entry's
 * Delay. Update lowers the volume over the last 0.75 seconds before an end point: the clip's
 * length by default, or a point set by StopAnimationSound. FadeOut is a separate coroutine that
 * ramps the current volume to zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
	[System.Serializable]
	public class AnimationSound
	{
		public AnimationClip Animation;
		public AudioClip AudioClip;
		public AudioClip ReverseAudioClip;
		/// <summary>
		/// This value is handed to AudioSource.Play(ulong) as its delay.
		/// </summary>
		public ulong Delay;
	}

	[AddComponentMenu("GalsaNia/Battleworlds/Units/Animation Sound Player")]
	public class AnimationSoundPlayer : MonoBehaviour
	{
		public AnimationSound[] AnimationSounds;
		private AudioSource audioSource;
		/// <summary>
		/// -1 means no stop was requested, so Update fades toward the clip's own end.
		/// </summary>
		private float _endTime = -1f;

		public void Awake()
		{
			this.audioSource = this.gameObject.GetComponent<AudioSource>();

			if( this.audioSource == null )
				this.audioSource = this.gameObject.AddComponent<AudioSource>();
		}

		public float SoundVolume
		{
			get
			{
				return SoundManagerComponent.GetVolumeByCategory( SoundManagerComponent.AudioCategories.SFX_Movement );
			}
		}

		private void Update()
		{
			if( this.audioSource != null && this.audioSource.isPlaying )
			{
				float end = _endTime < 0 ? this.audioSource.clip.length : _endTime;

				// For a 2 s clip at time 1.5 s: (2 - 1.5) / 0.75 = 0.67, so the volume is two
				// thirds of SoundVolume. Before 1.25 s the value exceeds 1, and Mathf.Lerp clamps
				// it to full volume.
				float progress = Mathf.Max( 0, ( float ) ( ( end - this.audioSource.time ) / 0.75f ) );

				this.audioSource.volume = Mathf.Lerp( 0f, this.SoundVolume, progress );
			}
		}

		public void PlayAnimationSound( AnimationClip animation, bool playReverse = false )
		{
			// Entries are matched by clip name; an animation with no entry plays nothing.
			AnimationSound animationSound = AnimationSounds.FirstOrDefault( animSound => animSound.Animation.name == animation.name );
			if( animationSound == null )
				return;
			
			if( this.audioSource.isPlaying )
				this.audioSource.Stop();

			this.audioSource.playOnAwake = false;
			this.audioSource.clip = animationSound.AudioClip;
			if( playReverse && animationSound.ReverseAudioClip != null )
			{
				this.audioSource.clip = animationSound.ReverseAudioClip;
			}
			this.audioSource.volume = this.SoundVolume;

			this.audioSource.rolloffMode = AudioRolloffMode.Linear;
			this.audioSource.minDistance = 50f;
			this.audioSource.maxDistance = 100f;

			// Resetting the end point stops an earlier stop request from cutting off the new clip.
			_endTime = -1f;

			this.audioSource.loop = false;
			this.audioSource.Play(animationSound.Delay);
		}

		public IEnumerator FadeOut( float duration )
		{
			float volumeFadeStart = this.audioSource.volume;
			float t = 0;
			// The loop ends once the volume is at or below 0.1, then snaps it to 0. From volume 1
			// with duration 2, that takes about 1.8 s.
			while( this.audioSource.volume > 0.1 )
			{
				t += Time.deltaTime / duration;
				this.audioSource.volume = Mathf.Lerp( volumeFadeStart, 0, t );
				yield return 0;
			}
			this.audioSource.volume = 0;
		}

		public void StopAnimationSound( AnimationClip animation, float fadeTime )
		{
			if( !audioSource.isPlaying )
				return;

			// Unlike PlayAnimationSound, this matches the animation by reference, not by name.
			AnimationSound animationSound = AnimationSounds.FirstOrDefault( animSound => animSound.Animation == animation );
			if( animationSound == null )
				return;

			// Only the entry's forward clip counts, so a playing reverse clip ignores the stop.
			if( audioSource.clip != animationSound.AudioClip )
				return;

			// Nothing is stopped here. Update fades to zero over the next 0.75 s, and the clip
			// then keeps playing at zero volume until it ends.
			_endTime = audioSource.time + 0.75f;
		}
	}
}
