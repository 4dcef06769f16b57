/*
 * Plays game audio through a listener and two 2D sources that it attaches at start-up, and scales
 * each sound by a per-category factor times the player's volume setting. While in game it splits
 * the map into 10x10 hex blocks and places one looping 3D ambient source per block, chosen from
 * that block's most common ground soundscape. Each update moves the listener to the view centre at
 * FloorHeight, damps ambient volume while the view moves, mutes sources on hexes that are not
 * visible, and steps a music playlist. Map loading sets ForceRebuild so the ambient sources are
 * rebuilt on the next update, and mission end switches the music to a victory or defeat theme.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    public class SoundManagerComponent : GameComponent
    {
        #region members
        /// <summary>
        /// Each category decides which volume setting GetVolumeByCategory reads and which factor
        /// from AudioCatModifiers scales it.
        /// </summary>
        public enum AudioCategories
        {
            Music,
            Video,
            Voice,
            SFX_Ambient,
            SFX_GUI,
            SFX_Combat,
            SFX_Movement
        }

        /// <summary>
        /// Option strings for the three volume settings; a setting's volume is its index here times
        /// 0.1, so "70%" gives 0.7.
        /// </summary>
        static List<string> volume = new List<string>{
            "0%",
            "10%",
            "20%",
            "30%",
            "40%",
            "50%",
            "60%",
            "70%",
            "80%",
            "90%",
            "100%"
        };
        
        /// <summary>
        /// Fixed mix per category, multiplied with the setting volume; there is one entry for each
        /// of the seven categories, so GetVolumeByCategory falls back to 1 only if this public list
        /// is changed.
        /// </summary>
        public static List<AudioCatMod> AudioCatModifiers = new List<AudioCatMod> { 
            new AudioCatMod(){Category = AudioCategories.Music, VolumeFactor = 0.7f},
            new AudioCatMod(){Category = AudioCategories.Voice, VolumeFactor = 0.7f},
            new AudioCatMod(){Category = AudioCategories.Video, VolumeFactor = 0.7f},
            new AudioCatMod(){Category = AudioCategories.SFX_Ambient, VolumeFactor = 0.3f},
            new AudioCatMod(){Category = AudioCategories.SFX_GUI, VolumeFactor = 0.9f},
            new AudioCatMod(){Category = AudioCategories.SFX_Combat, VolumeFactor = 0.6f},
            new AudioCatMod(){Category = AudioCategories.SFX_Movement, VolumeFactor = 0.3f}
        };


        [System.Serializable]
        public class AudioCatMod
        {
            public AudioCategories Category;
            public float VolumeFactor;
        }

        /// <summary>
        /// Clips already loaded by LoadAudioClip, keyed by the path without the "sounds/" prefix.
        /// </summary>
        private Dictionary<string, AudioClip> _audioClipCache;
        private AudioListener mListener;  // audio listener
        private AudioSource mSoundSource; // 2d one-shot audio source
        private AudioSource mMusicSource; // 2d music audio source

        /// <summary>
        /// Played by Mission_MissionEnded in place of the playlist, but UpdateMusic's countdown
        /// keeps running and will replace it with the next song.
        /// </summary>
        public AudioClip ThemeVictory;
        public AudioClip ThemeDefeat;
        
        protected GameViewComponent _view;

        /// <summary>
        /// Set by OnMapLoaded; UpdateComponent clears it and calls Rebuild, but only while _view is
        /// set.
        /// </summary>
        public bool ForceRebuild = false;

        /// <summary>
        /// Gates ambient work: LoadVisualGrounds at init, the sources built in Rebuild and the
        /// volumes set in SetAmbientVolume all depend on it.
        /// </summary>
        public bool IsIngame = false;

        /// <summary>
        /// Instantiated by Play3D for each ambient source, which reads an AudioSource from the
        /// copy.
        /// </summary>
        public GameObject AmbientSourceTemplate = null;

        /// <summary>
        /// Height the listener is held at, while its X and Z follow the view centre.
        /// </summary>
        public float FloorHeight;

        /// <summary>
        /// Time left before PlayNextSong, lowered by dt each update; the first song starts once it
        /// drops below zero.
        /// </summary>
        public float NextMusicCountdown;

        /// <summary>
        /// Grows without bound; PlayNextSong wraps it with modulo over Music.Count.
        /// </summary>
        public int NextMusicIndex;

        public List<AudioClip> Music;

        /// <summary>
        /// Ground definitions keyed by MapID, so the values stored in Game.Map.Grounds can look up
        /// their Soundscape in Rebuild.
        /// </summary>
        private Dictionary<int, VisualGround> _visualGrounds = new Dictionary<int, VisualGround>();
        public List<AmbientSoundscape> Ambience = new List<AmbientSoundscape>();

        /// <summary>
        /// Matched by Name against a ground's Soundscape string in Rebuild.
        /// </summary>
        [System.Serializable]
        public class AmbientSoundscape
        {
            public List<AudioClip> Clips;
            public string Name;
        }

        /// <summary>
        /// Ambient sources made by Rebuild; each is destroyed and the list cleared before sources
        /// are rebuilt.
        /// </summary>
        private List<AmbiSourceEntry> _ambientSources = new List<AmbiSourceEntry>();

        /// <summary>
        /// Pairs an instantiated ambient GameObject with the hex it stands on, so SetAmbientVolume
        /// can test that hex for visibility.
        /// </summary>
        public class AmbiSourceEntry
        {
            private Hex _pos;

            public Hex Pos
            {
                get { return _pos; }
            }

            private GameObject _sourceObject;

            public AmbiSourceEntry(GameObject obj, Hex pos)
            {
                _sourceObject = obj;
                _pos = pos;
            }

            public AudioSource AudioSource
            {
                // Looked up on each access rather than stored.
                get { return _sourceObject.GetComponent<AudioSource>(); }								 
            }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(_sourceObject);
            }
        }

        /// <summary>
        /// Turns a volume setting into 0..1 by finding its current string in the volume list; "50%"
        /// is at index 5, giving 0.5.
        /// </summary>
        private static float GetVolume(string settingsName)
        {
            return volume.IndexOf(GameApplication.Instance.Settings.GetList(settingsName).Value) * 0.1f;
        }

        /// <summary>
        /// Voice and Video share the "Video" setting, Music uses "Music", and every SFX category
        /// uses "Sounds". Music at "50%" gives 0.5 * 0.7 = 0.35.
        /// </summary>
        public static float GetVolumeByCategory(AudioCategories cat)
        {
            AudioCatMod mod = AudioCatModifiers.FirstOrDefault(ac => ac.Category == cat);
            if (mod == null)
            {
                UnityEngine.Debug.Log("Audio Category " + cat + " has no VolumeFactor assigned!");
                return 1;
            }
            if (cat == AudioCategories.Music)
            {
                return GetVolume("Music") * mod.VolumeFactor;
            } else if (cat == AudioCategories.Voice || cat == AudioCategories.Video)
            {
                return GetVolume("Video") * mod.VolumeFactor;
            }
            else
            {
                return GetVolume("Sounds") * mod.VolumeFactor;
            }
        }

        /// <summary>
        /// Registers the three volume settings under "Game" with the volume options and "50%" as
        /// the default.
        /// </summary>
        public static void InitSettings(SettingsManager settings)
        {
            settings.InitList("Sounds", "Game", volume, "50%");
            settings.InitList("Music", "Game", volume, "50%");
            settings.InitList("Video", "Game", volume, "50%");
        }
        #endregion

        #region methods

        public SoundManagerComponent()
        {
            _audioClipCache = new Dictionary<string, AudioClip>();
        }

        /// <summary>
        /// Only clips that are found get cached, so a missing path is loaded again on each call and
        /// returns null each time.
        /// </summary>
        public AudioClip LoadAudioClip(string path)
        {
            if (!_audioClipCache.ContainsKey(path))
            {
                AudioClip ac = Resources.Load("sounds/" + path) as AudioClip;
                if (ac != null)
                {
                    _audioClipCache[path] = ac;
                }
                return ac;
            }
            else
            {
                return _audioClipCache[path];
            }
        }

        /// <summary>
        /// Reapplies the ambient volume to running 3D sources; one-shot sounds read the setting
        /// anew each time PlaySound runs.
        /// </summary>
        private void SoundVolume_Changed(object sender, ValueChangedEventArgs<string> e)
        {
            GetVolumeByCategory(AudioCategories.SFX_Ambient);
            SetAmbientVolume();           
        }

        /// <summary>
        /// Visible hexes get the ambient volume times a damping factor from recent view movement,
        /// and hidden ones get 0. With _accuDistance at 1 the factor is 1/2 = 0.5; at 4 it would be
        /// 0.2 but is clamped up to 0.3, so movement never lowers ambience below 30% of its
        /// setting.
        /// </summary>
        private void SetAmbientVolume()
        {
            if (!IsIngame) return;

            VisibilityLayer _visibilityLayer = Game.Map.Visibility.CurrentLayer;

            float vol = GetVolumeByCategory(AudioCategories.SFX_Ambient);
            float dampFactor = Mathf.Clamp(1 / (_accuDistance + 1), 0.3f, 1f);
            foreach (var aes in _ambientSources)
            {
                if (_visibilityLayer.IsVisible(aes.Pos))
                {
                    aes.AudioSource.volume = vol * dampFactor;
                }
                else
                {
                    aes.AudioSource.volume = 0;
                }
            }
        }

        /// <summary>
        /// Applies the new Music setting to the running music source, if InitAudioSources created
        /// one.
        /// </summary>
        private void MusicVolume_Changed(object sender, ValueChangedEventArgs<string> e)
        {
            Logger.Log("Music volume changed to " + GetVolumeByCategory(AudioCategories.Music) + " e.g. " + e.NewValue, LogLevel.Log);
            if (mMusicSource != null)
                mMusicSource.volume = GetVolumeByCategory(AudioCategories.Music);
        }

        /// <summary>
        /// Play a sound in 2D.
        /// </summary>
        /// <param name="clip">The sound to play.</param>
        /// <param name="cat">The audio category that determines the volume.</param>
        public void PlaySound(AudioClip clip, AudioCategories cat)
        {
            if (mSoundSource != null)
            {
                mSoundSource.PlayOneShot(clip, GetVolumeByCategory(cat));
            }
        }

        /// <summary>
        /// Restarts the music source with the given clip at the current Music volume; it does
        /// nothing if no source was created.
        /// </summary>
        public void PlayMusic(AudioClip clip)
        {
            if (mMusicSource != null)
            {
                mMusicSource.Stop();
                mMusicSource.clip = clip;                
                mMusicSource.volume = GetVolumeByCategory(AudioCategories.Music);
                mMusicSource.Play();
            }
        }
                         
        private bool IsActive(GameObject go)
        {
            return (go && go.activeInHierarchy);
        }

        /// <summary>
        /// Runs the base setup first and returns false if that fails. It then finds the view, hooks
        /// visibility changes, and loads ground definitions only while IsIngame, so that Rebuild
        /// has them. Next it creates the listener and 2D sources, registers the Sounds and Music
        /// settings through InitList and hooks their Changed events. Map load and mission end
        /// handlers are hooked last, and DeinitializeComponent removes each of these handlers.
        /// </summary>
        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent()) return false;

            TimeLog log = new TimeLog();
            _view = GameApp.Components.Find<GameViewComponent>();
            Game.Map.Visibility.CurrentVisiblityChanged += OnVisiblityChanged;
            log.Log("SMC Base");
            if (IsIngame) 
            { 
                LoadVisualGrounds();
                log.Log("SMC LoadVisualGrounds");
            }
            InitAudioSources();
            log.Log("SMC InitAudioSources");

            GameApp.Settings.InitList("Sounds", "Game", volume, "50%").Changed += SoundVolume_Changed;
            GameApp.Settings.InitList("Music", "Game", volume, "50%").Changed += MusicVolume_Changed;
            
            Game.Map.OnMapLoaded += OnMapLoaded;

            Game.Mission.MissionEnded += Mission_MissionEnded;
                        
            return true;
        }

        /// <summary>
        /// Hides or reveals ambient sources when the visible layer changes.
        /// </summary>
        void OnVisiblityChanged(object sender, System.EventArgs e)
        {
            SetAmbientVolume();
        }

        /// <summary>
        /// Reuses any listener in the scene, otherwise adds one to the main camera or to the first
        /// camera found, then adds both 2D sources to the listener's object. It runs only while
        /// mListener is null, so repeated calls add no more sources. With no listener and no
        /// camera, both sources stay null and playback calls do nothing.
        /// </summary>
        private void InitAudioSources()
        {
            if (mListener == null)
            {
                //first try any existing audio listener, otherwise add one to the main camera or any other camera
                mListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
                if (mListener == null)
                {
                    Camera cam = Camera.main;
                    if (cam == null) cam = FindObjectOfType(typeof(Camera)) as Camera;
                    if (cam != null)
                    {
                        mListener = cam.gameObject.AddComponent<AudioListener>();
                    }
                }

                if (mListener != null)
                {
                    mSoundSource = mListener.gameObject.AddComponent<AudioSource>();
                    mMusicSource = mListener.gameObject.AddComponent<AudioSource>();
                }
            }
        }
        
        /// <summary>
        /// Removes the handlers that InitializeComponent added, using GetList for the settings it
        /// created with InitList.
        /// </summary>
        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            GameApp.Settings.GetList("Sounds").Changed -= SoundVolume_Changed;
            GameApp.Settings.GetList("Music").Changed -= MusicVolume_Changed;

            Game.Mission.MissionEnded -= Mission_MissionEnded;
            Game.Map.OnMapLoaded -= OnMapLoaded;

            Game.Map.Visibility.CurrentVisiblityChanged -= OnVisiblityChanged;
        }

        /// <summary>
        /// Camera travel with decay: each update adds that frame's distance and then multiplies by
        /// 0.92. A steady move of d per update settles near 11.5d, and the value fades toward 0
        /// once the view stops.
        /// </summary>
        private float _accuDistance = 0;
        /// <summary>
        /// Update the AudioListener position, the ambient volume and the music.
        /// </summary>
        public override void UpdateComponent(float dt)
        {
            base.UpdateComponent(dt);
            
            if (_view != null)
            {
                if (ForceRebuild)
                {
                    ForceRebuild = false;
                    Rebuild();
                }

                AudioListener listener = GetComponentInChildren<AudioListener>();
                // The distance from the last view centre feeds the ambient damping; on the first
                // update _pos is the origin, so that step counts the full distance from it.
                Vector3 nPos = _view.ViewToWorld(new Vector3(0.5f, 0.5f));
                float dist = (_pos - nPos).magnitude;
                _pos = nPos;

                listener.transform.position = new Vector3(_pos.x, FloorHeight, _pos.z);
                _accuDistance += dist;
                _accuDistance *= 0.92f;
                
                SetAmbientVolume();
                
                UpdateMusic(dt);
            }
        }

        /// <summary>
        /// Last view centre from ViewToWorld, kept to measure how far the view moved in each
        /// update.
        /// </summary>
        Vector3 _pos = Vector3.zero;

        private void UpdateMusic(float dt)
        {
            NextMusicCountdown -= dt;
            if (NextMusicCountdown < 0)
            {
                PlayNextSong();
            }
        }

        /// <summary>
        /// Play the next song from the Music list.
        /// </summary>
        private void PlayNextSong()
        {
            if (Music.Count > 0)
            {
                // Post-increment plays the current index and then advances it; with three songs
                // and index 4 it plays song 1 and leaves index at 5.
                AudioClip next = Music[NextMusicIndex++ % Music.Count];
                PlayMusic(next);
                // The next song starts after this clip plus MusicPauseLength of silence, counted
                // in the same units as dt.
                NextMusicCountdown = next.length + MusicPauseLength;
            }
            else
            {
                // With no songs the source is given no clip and the countdown is not reset, so
                // this branch runs again on every update.
                PlayMusic(null);
            }
        }

        /// <summary>
        /// Pause added after each song before PlayNextSong runs again.
        /// </summary>
        public int MusicPauseLength = 300; 

        /// <summary>
        /// Only sets the flag, so the rebuild happens in the next UpdateComponent.
        /// </summary>
        protected virtual void OnMapLoaded(object sender, System.EventArgs e)
        {
            ForceRebuild = true;
        }

        /// <summary>
        /// Uses the first local human player; with none, the music is left unchanged.
        /// </summary>
        private void Mission_MissionEnded(object sender, GalsaNia.BW.Game.Core.Missions.MissionEndEventArgs e)
        {
            Player localPlayer = Game.Processor.GetPlayers().FirstOrDefault(p => p.PlayerType == PlayerType.LocalHuman);
            if (localPlayer == null)
                return;

            if (e.MissionEnd.IsTeamVictorious(localPlayer.Team))
            {
                PlayMusic(ThemeVictory);                
            } else {
                PlayMusic(ThemeDefeat);
            }
        }

        /// <summary>
        /// Places one looping ambient source per 10x10 block of hexes, at the block centre, using
        /// the soundscape most common in that block. A trailing partial block, or any map less than
        /// 10 hexes wide or high, gets no source.
        /// </summary>
        protected void Rebuild() 
        {
            foreach(AmbiSourceEntry aes in _ambientSources)
            {
                aes.Destroy();
            }
            _ambientSources.Clear();

            if (IsIngame)
            {
                Dictionary<string, int> ssDist = new Dictionary<string, int>();
                
                int mapWidth = Game.Map.Grounds.Width;
                int mapHeight = Game.Map.Grounds.Height;
                // x advances only while a full 10-hex block still fits: a width of 25 gives blocks
                // at x 0 and 10, and columns 20 to 24 get no source.
                for (int x = 0; x <= mapWidth - 10; x+= 10)
                {
                    for (int y = 0; y <= mapHeight - 10; y+=10)
                    {
                        // Counts per soundscape name within one block, reset for each block.
                        ssDist.Clear();
                        for (int xx = 0; xx < 10; xx++)
                        {
                            for (int yy = 0; yy < 10; yy++)
                            {
                                int g = Game.Map.Grounds[x + xx, y + yy];
                                string ss = _visualGrounds[g].Soundscape;
                                if (ssDist.ContainsKey(ss))
                                {
                                    ssDist[ss]++;
                                }
                                else
                                {
                                    ssDist[ss] = 0;
                                }
                            }
                        }


                        // Picks the name with the highest count; among tied names, the one the
                        // dictionary enumerates first wins.
                        var dominantSS = ssDist.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).FirstOrDefault();
                        if (dominantSS != null)
                        {
                            // The name must match an entry in Ambience, or the block gets no
                            // source.
                            var soundscape = Ambience.Where(ss => ss.Name == dominantSS).FirstOrDefault();

                            if (soundscape != null)
                            {
                                // Clip choice varies with block position: with three clips, the
                                // block at x 10, y 20 uses clip 30 % 3 = 0.
                                int ki = (x + y) % soundscape.Clips.Count;
                                AudioClip ac = soundscape.Clips[ki];
                                if (ac != null)
                                {
                                    // Offsets each block's start within its clip: with width 40, x
                                    // 10 and y 20, this is 810 modulo the clip length in seconds.
                                    float time = ((y * mapWidth + x) % ac.length);
                                    // Block centre: the block at 0,0 places its source at hex 5,5.
                                    Hex p = new Hex(x + 5, y + 5);
                                    var entry = new AmbiSourceEntry(Play3D(ac, _view.HexToWorld(p), AudioCategories.SFX_Ambient, time), p);
                                    _ambientSources.Add(entry);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The instance becomes a child of this object and loops from the given time; the volume
        /// set here is overwritten by SetAmbientVolume on the next update.
        /// </summary>
        public GameObject Play3D(AudioClip clip, Vector3 pos, AudioCategories cat, float time)
        {
            GameObject i = (GameObject)Instantiate(AmbientSourceTemplate);
            i.transform.parent = this.gameObject.transform;
            i.transform.position = pos;

            AudioSource audio = i.GetComponent<AudioSource>();
            audio.clip = clip;
            audio.volume = GetVolumeByCategory(cat);
            audio.time = time;
            audio.loop = true;
            audio.Play();

            return i;
        }

        /// <summary>
        /// Rebuilds the MapID lookup from the "Terrain" resources; a later entry with the same
        /// MapID replaces an earlier one.
        /// </summary>
        private void LoadVisualGrounds()
        {
            _visualGrounds.Clear();

            var groundslist = ResourceCache.Get<VisualGround>("Terrain");
            foreach (VisualGround g in groundslist)
			{
				_visualGrounds[g.MapID] = g;
			}
        }

        #endregion
    }
}
