/*
 * Plays one music clip repeatedly, with a pause between repeats, at a volume taken from the
 * "Music" list setting ("0%" to "100%"). Initialization registers that setting, subscribes to its
 * changes and makes sure an AudioSource exists. UpdateComponent counts the repeat timer down only
 * while nothing is playing, and playMusic restarts the clip and reloads the timer. The change
 * handler stops playback, schedules an immediate start, or adjusts the volume, depending on the
 * new value.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Components/Background Music Component")]
    class BackgroundMusicComponent : GameComponent
    {
        public AudioClip MusicClip;
        public AudioSource AudioSource;
        public float RepeatDelay;

        float _repeatTimer;

        string _playBackgroundMusic;

        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
                return false;

            this.GameApp.Settings.InitList("Music", "Game", volume, "50%").Changed += new EventHandler<Core.Game.ValueChangedEventArgs<string>>(BackgroundMusicComponent_Changed);
            this._playBackgroundMusic = this.GameApp.Settings.GetList("Music").Value;

            if (AudioSource == null)
                AudioSource = gameObject.audio;

            if (AudioSource == null)
            {
                AudioSource = gameObject.AddComponent<AudioSource>();
                AudioSource.playOnAwake = false;
            }

            return true;
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because C# delegate equality compares target and
        /// method, not the instance.
        /// </summary>
        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            if (AudioSource.isPlaying)
            {
                AudioSource.Stop();
            }

            this.GameApp.Settings.GetList("Music").Changed -= new EventHandler<Core.Game.ValueChangedEventArgs<string>>(BackgroundMusicComponent_Changed);
        }

        /// <summary>
        /// _repeatTimer starts at 0, so the first update with music enabled starts playback. With
        /// RepeatDelay 5, the clip replays about 5 seconds after it ends, because the timer only
        /// runs while the source is silent.
        /// </summary>
        public override void UpdateComponent(float deltaTime)
        {
            base.UpdateComponent(deltaTime);

            if (this._playBackgroundMusic == "0%")
                return;

            if (!AudioSource.isPlaying)
                _repeatTimer -= deltaTime;

            if (_repeatTimer <= 0.0f)
                playMusic();
        }

        private void playMusic()
        {
            if (this._playBackgroundMusic == "0%")
                return;

            AudioSource.clip = MusicClip;
            // The list index doubles as tenths of full volume, so "50%" at index 5 gives 0.5.
            AudioSource.volume = (float)volume.IndexOf(this._playBackgroundMusic) * 0.1f;
            AudioSource.Play();
            _repeatTimer = RepeatDelay;
        }

        void BackgroundMusicComponent_Changed(object sender, Core.Game.ValueChangedEventArgs<string> e)
        {
            this._playBackgroundMusic = e.NewValue;

            // "0%" stops playback. Any other value while silent zeroes the timer so the next
            // update plays. A different value while playing changes only the volume.
            if (this.AudioSource.isPlaying && this._playBackgroundMusic == "0%")
                this.AudioSource.Stop();

            else if(!AudioSource.isPlaying && _playBackgroundMusic != "0%")
                _repeatTimer = 0.0f;

            else if (this.AudioSource.isPlaying && e.OldValue != e.NewValue && e.NewValue != "0%")
                this.AudioSource.volume = (float)volume.IndexOf(this._playBackgroundMusic) * 0.1f;
        }

        /// <summary>
        /// The order matters: each entry's index is its volume in tenths.
        /// </summary>
        private static List<string> volume = new List<string> { "0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%" };
    }
}
