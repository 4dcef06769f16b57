using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using UnityEngine;
using GalsaNia.BW.Game.Unity.Extensions;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// Handles all the situations that can occur when
    /// including a cutscene in a campaign.
    /// </summary>
    [AddComponentMenu("GalsaNia/Battleworlds/Cutscene")]
    public class CutsceneComponent : GameComponent
    {
        #region Serialized Members accessed by Mission Data Load
        /// <summary>
        /// Any audio associated with this cutscene should be added to this source audio game object
        /// </summary>
        public GameObject go;

        /// <summary>
        /// The subtitle player this cutscene uses.
        /// </summary>
        protected SubtitlePlayer subPlayer;

        private bool _finished;

        /// <summary>
        /// The cutscene voice-over audio source.
        /// </summary>
        public AudioSource VoiceAudioSource;

        /// <summary>
        /// The cutscene voice-over audio clip name.
        /// </summary>
        public string VoiceAudioClipName;

        private bool cutsceneStarted;
        private bool startCutscene = false;

        private AssetBundle _ab;

        // Cameras and surfaces affected by the bloom, anti-aliasing and reflection settings
        public List<Camera> sceneCameras = new List<Camera>();
        public List<GameObject> mirrorSurfaces = new List<GameObject>();

        /// <summary>
        /// Registers the graphics and voice-text settings under their categories.
        /// </summary>
        public static void InitSettings( SettingsManager settings )
        {
            settings.InitBool( "Bloom", "Graphics" );
            settings.InitBool( "AmbientOcclusion", "Graphics" );
            settings.InitBool( "Reflections", "Graphics" );
            settings.InitBool( "VoiceText", "Game" );
        }
        #endregion

        /// <summary>
        /// Starts the cutscene audio when requested and finishes the cutscene when it is skipped
        /// or its audio has ended.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void UpdateComponent( float deltaTime )
        {
            base.UpdateComponent( deltaTime );

            // Escape or a left click skips; Finish ignores repeated calls.
            if ( Input.GetKeyDown( KeyCode.Escape ) || Input.GetMouseButtonDown( 0 ) )
            {
                Finish();
            }

            // One-shot request from StartCutscene, handled on the next update.
            if ( startCutscene )
            {
                if ( go != null && go.audio != null )
                {
                    go.audio.volume = SoundManagerComponent.GetVolumeByCategory( SoundManagerComponent.AudioCategories.Video );
                    go.audio.time = 0;
                    go.audio.Play();   
                }
                if ( VoiceAudioSource != null )
                {
                    VoiceAudioSource.volume = SoundManagerComponent.GetVolumeByCategory( SoundManagerComponent.AudioCategories.Voice );
                }
                cutsceneStarted = true;
                startCutscene = false;
            }

            // Once started, the cutscene ends as soon as go's audio is no longer playing.
            if ( cutsceneStarted && go != null )
            {

                if ( !go.audio.isPlaying )
                {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Notify the cutscene component to start, position the time at zero and play.
        /// </summary>
        public void StartCutscene()
        {
            startCutscene = true;
        }

        #region GameComponent Interface
        /// <summary>
        /// Called when the component is loaded.
        /// </summary>
        /// <returns></returns>
        public override bool InitializeComponent()
        {
            if ( !base.InitializeComponent() ) return false;
            
            _finished = false;

            var voicePath = GameApp.I18n.GetVoicePath();

            AudioClip audioClip;

            if ( !string.IsNullOrEmpty( VoiceAudioClipName ) )
            {
                _ab = AssetBundle.CreateFromFile( voicePath + "/voiceover.data" );

                if ( _ab != null )
                {
                    audioClip = _ab.Load( VoiceAudioClipName ) as AudioClip;

                    if ( audioClip != null )
                    {
                        Debug.Log( "Voice Audio Clip: " + audioClip.name );
                        var playing = VoiceAudioSource.isPlaying;
                        var time = VoiceAudioSource.time;
                        VoiceAudioSource.clip = audioClip;
                        VoiceAudioSource.volume = SoundManagerComponent.GetVolumeByCategory( SoundManagerComponent.AudioCategories.Voice );
                        if ( playing )
                        {
                            VoiceAudioSource.time = time;
                            VoiceAudioSource.Play();
                        }
                    }
                }
            }

            bool bloomEnabled = GameApp.Settings.GetBool( "Bloom" ).Value;
            var aaEnabled = GameApp.Settings.GetEnum<RenderSettingsComponent.AntiAliasing>( "Anti-Aliasing" ).Value;
            bool reflectionsEnabled = GameApp.Settings.GetBool( "Reflections" ).Value;

            // Lens Bloom
            foreach ( var camera in sceneCameras )
            {
                if ( camera == null ) continue;

                var bloom = camera.GetComponent( "BloomAndLensFlares" ) as Behaviour;
                if ( bloom != null )
                {
                    bloom.enabled = bloomEnabled;
                }

                var aa = camera.GetComponent( "AntialiasingAsPostEffect" ) as Behaviour;
                if ( aa != null )
                {
                    aa.enabled = ( aaEnabled != RenderSettingsComponent.AntiAliasing.None );
                }
            }

            // Reflections
            foreach ( var surface in mirrorSurfaces )
            {

                if ( surface == null ) continue;

                var mirror = surface.GetComponent( "MirrorReflection" ) as MonoBehaviour;
                if ( mirror != null )
                {
                    mirror.enabled = reflectionsEnabled;
                }

                surface.renderer.material.SetFloat( "_ReflAmount", mirror != null && mirror.enabled ? 0f : 0.3f );
            }

            return true;
        }


        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            if ( _ab != null )
            {
                // Unloading with true also frees the voice clip loaded from the bundle.
                _ab.Unload( true );
            }
        }

        /// <summary>
        /// Transitions away from the cutscene and marks it as seen.
        /// </summary>
        public void Finish()
        {
            // Skip and audio end can both call this; the flag makes sure the cutscene is marked
            // done and the scene is left only once.
            if ( !_finished )
            {
                _finished = true;

                // Mark the cutscene as seen
                GameApp.CampaignManager.CutsceneDone( GameApp.StateHandler.CurrentState );

                GameApp.StateHandler.LeaveCustomScene();
            }
        }
        #endregion
    }
}
