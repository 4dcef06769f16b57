/*
 * Boots and drives the game application from a Unity component. Awake keeps this component alive
 * across scene loads while no application exists, and removes it otherwise. The first Update runs
 * Init, which creates the static GameApplication, loads manifests, language, maps, campaigns, help
 * and profile data from fixed folders, attaches a GameStateHandler, and registers per-component
 * settings. After that, Update forwards each frame's delta time to the application. The event
 * handlers route core log messages to the Unity console, compare state hashes on dequeued orders
 * to detect desync, and switch input modes when a unit is selected.
 */
using UnityEngine;
using GalsaNia.BW.Game.Unity.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using GalsaNia.BW.Game.Core;
using System.IO;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Input;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Components;
using GalsaNia.BW.Game.Unity;
using GalsaNia.BW.Game.Unity.Components;
using GalsaNia.BW.Game.Core.Maps;

namespace GalsaNia.BW.Game
{
    [AddComponentMenu("GalsaNia/Starter")]
    public class Starter : MonoBehaviour
    {
        public bool Verbose = false;
        public bool MonitorSyncState = false;

        public List<TextAsset> unitFiles = new List<TextAsset>();
        public TextAsset mapFile;

        public TextAsset groundsFile;
        public TextAsset mapObjectFile;

        public Texture loadingBackground;
        public Texture loadingProgressBar;
        public Texture loadingProgressBarBackground;
        public Texture TipBackground;

        private static GameApplication _app;

        public void Awake()
        {
            // Invariant culture makes number parsing and formatting on this thread independent of
            // the system locale, so "0.5" in data files reads the same on every machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // _app is static and is assigned only in Init, which runs from the first Update. A
            // Starter that wakes after that point destroys itself, which leaves a single driver.
            if (_app == null)
            {
                DontDestroyOnLoad(this);

                Application.runInBackground = true;
                Application.targetFrameRate = 60;
                Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;
            }
            else
            {
                Destroy(this);
            }
        }

        public void Start()
        {
        }

        /// <summary>
        /// Runs once, from the first Update. Each stage ends with a labelled TimeLog entry, so
        /// loading time can be followed stage by stage in the log.
        /// </summary>
        void Init()
        {
            // #### Assign components once ####
            TimeLog log = new TimeLog();

            // Subscribing first means messages raised by the loading steps below already reach the
            // Unity console through Logger_LoggingMessage.
            Logger.LoggingMessage += Logger_LoggingMessage;
            // _app is non-null from here on. If a later step throws, Update will not call Init
            // again.
            _app = new GameApplication();
            // activate debug mode if "-debug" command line argument is supplied
            if (System.Environment.GetCommandLineArgs().Contains("-debug") || Application.isEditor)
                _app.Mode = GameApplication.ApplicationMode.Debug;
            else
                _app.Mode = GameApplication.ApplicationMode.Release;
            log.Log("#GS# GameApp!");
            _app.Game.Units.OnUnitSelected += UnitManager_OnUnitSelected;

            _app.Resources.LoadManifestXml(_app.Resources.GetFileContents(Application.streamingAssetsPath + "/Grounds/grounds.xml"));
            _app.Resources.LoadManifestXml(_app.Resources.GetFileContents(Application.streamingAssetsPath + "/Grounds/mapobjects.xml"));
            _app.Resources.LoadManifestXml(_app.Resources.GetFileContents(Application.streamingAssetsPath + "/Grounds/upgrades.xml"));
            // Directory.GetFiles throws if the Units folder is missing, which aborts Init. The
            // manifest load order follows the file system's ordering and is not guaranteed to be
            // sorted.
            string[] unitPaths = Directory.GetFiles(Application.streamingAssetsPath + "/Units", "*.xml");
            foreach (string unitFile in unitPaths)
            {
                _app.Resources.LoadManifestXml(_app.Resources.GetFileContents(unitFile));
            }

            log.Log("#GS# Manifestes!");
            _app.SaveGameManager.SaveGamePath = _app.Config.UserDataPath + "/Savegames";
            _app.I18n.LanguagePath = Application.streamingAssetsPath + "/Lang";
            // SystemLanguage.ToString() yields the enum name, for example "German", and that name
            // is what I18n receives.
            _app.I18n.Init(Application.systemLanguage.ToString());

            log.Log("#GS# I18N!");

            // Official maps and challenges come from streaming assets and from the Devmaps and
            // Devchallenge folders beside the data folder (the parent of Application.dataPath).
            // Only the user-data folder is loaded as Custom.
            _app.MapRepository.LoadMaps(Application.streamingAssetsPath + "/Maps", MapClassification.Official);
            _app.MapRepository.LoadMaps(Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Devmaps"), MapClassification.Official);
            _app.MapRepository.LoadMaps(_app.Config.UserDataPath + "/Maps/Multiplayer", MapClassification.Custom);
            _app.MapRepository.LoadMaps(Application.streamingAssetsPath + "/Challenge", MapClassification.OfficialChallenge);
            _app.MapRepository.LoadMaps(Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Devchallenge"), MapClassification.OfficialChallenge);
            log.Log("#GS# Maps!");

            _app.CampaignManager.LoadCampaigns(Application.streamingAssetsPath + "/Campaigns");
            _app.CampaignManager.LoadCampaigns(Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Devcampaigns"));
            log.Log("#GS# Campaigns!");

            _app.Profiles.ProfilesPath = _app.Config.UserDataPath + "/Profiles";
            log.Log("#GS# Profiles!");

            _app.Community.countAvatarImages(Application.streamingAssetsPath);

            // load help texts and entries
            _app.HelpManager.LoadEntries(Application.streamingAssetsPath + "/Help");
            _app.HelpManager.LoadTextMessages(Application.streamingAssetsPath + "/Help/TextMessages");

            log.Log("#GS# HelpManager!");

            // The version file is read from the process working directory, not from streaming
            // assets.
            string versionTxtPath = Path.Combine(System.Environment.CurrentDirectory, "version");
            GameApplication.Version = _app.Resources.GetFileContents(versionTxtPath);
            // Initialize returns the instance that replaces _app. The dispatcher handlers below
            // are attached to that returned instance, so they must stay after this line.
            _app = GameApplication.Initialize(_app);
            _app.Game.OrderDispatcher.OnOrderDispatched += OrderDispatcher_OnOrderDispatched;
            _app.Game.OrderDispatcher.OnOrderDequeued += OrderDispatcher_OnOrderDequeued;
            log.Log("#GS# GameApp!");

            // In verbose mode, logs every component that is still waiting for initialization at
            // this point.
            if (Verbose)
            {
                foreach (var c in _app.Components.Pending)
                    Debug.Log("Registered " + c.GetType().ToString());
            }
            _app.Profiles.LoadProfile();

            log.Log("#GS# Profiles!");

            // The handler lives on this same persistent game object. It receives the
            // loading-screen textures set in the inspector and becomes the application's
            // StateHandler.
            GameStateHandler handler = gameObject.AddComponent<GameStateHandler>();
            handler.SetApplication(_app);
            handler.Background = loadingBackground;
            handler.ProgressBarBack = loadingProgressBarBackground;
            handler.TipBackground = TipBackground;
            handler.ProgressBar = loadingProgressBar;
            _app.StateHandler = handler;
            log.Log("#GS# GameStateHandler!");
            InitSettings();
            log.Log("#GS# InitSettings!");
        }

        /// <summary>
        /// Registers each component type's settings on the shared SettingsManager. It runs last in
        /// Init, after the profile has loaded.
        /// </summary>
        void InitSettings()
        {
            RenderSettingsComponent.InitSettings(_app.Settings);
            SeamRenderComponent.InitSettings(_app.Settings);
            ManualCamMovement.InitSettings(_app.Settings);
            StatsComponent.InitSettings(_app.Settings);
            HotKeyMap.InitSettings(_app.Settings);
            CutsceneComponent.InitSettings(_app.Settings);
            SoundManagerComponent.InitSettings(_app.Settings);
            UnitController.InitSettings(_app.Settings);
        }

        /// <summary>
        /// Prefixes the frame number, so "msg" logged on frame 120 prints as "[120] msg". Trace,
        /// Debug and Log all map to Debug.Log; a level not listed here prints nothing.
        /// </summary>
        void Logger_LoggingMessage(object sender, LogEventArgs e)
        {
            var prefix = "[" + Time.frameCount + "] ";
            switch (e.level)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                case LogLevel.Log:
                    Debug.Log(prefix + e.message);
                    break;
                case LogLevel.Warning:
                    Debug.LogWarning(prefix + e.message);
                    break;
                case LogLevel.Error:
                    Debug.LogError(prefix + e.message);
                    break;
            }
        }

        /// <summary>
        /// Desync check. An order with Hash 0 has not been stamped yet, so it receives this
        /// client's current state hash. A stamped order is compared instead: mine 1234 against its
        /// 1234 logs a match at trace level, while 1234 against 5678 logs an error.
        /// </summary>
        void OrderDispatcher_OnOrderDequeued(object sender, Core.Orders.OrderEventArgs e)
        {
            int me = _app.Game.GetStateHash();

            if (e.Order.Hash != 0)
            {
                int other = e.Order.Hash;
                string all = string.Format("my: {0} his: {1} order: {2}", me, other, e.Order.Id);
                if (other == me)
                    Logger.Log(all + " StateHash matches!", LogLevel.Trace);
                else
                    Logger.Log(all + " StateHash does NOT match! Game is async! ", LogLevel.Error);
            }
            else
            {
                Logger.Log(string.Format("my: {0} order: {1}", me, e.Order.Id), LogLevel.Trace);
                e.Order.Hash = me;
            }
            
        }

        void OrderDispatcher_OnOrderDispatched(object sender, Core.Orders.OrderEventArgs e)
        {
        }

        #region MonoBehaviour Implementation

        /// <summary>
        /// Lazy initialization guarantees _app is set before the first _app.Update call.
        /// </summary>
        public void Update()
        {
            if (_app == null)
                Init();
            _app.Update(Time.deltaTime);

            // In verbose mode, a warning is written every frame for each component still pending.
            if (Verbose)
            {
                foreach (var c in _app.Components.Pending)
                    Debug.LogWarning("GameComponent still awaiting initialization: " + c.GetType().ToString());
            }

            // Debug mode only: holding P and T together sets every RenderComponent except the
            // terrain renderer, plus the tactical renderer, to UpdatePriority.Never. Nothing in
            // this class restores them.
            if (_app.Mode == GameApplication.ApplicationMode.Debug &&
                Input.GetKey(KeyCode.P) && Input.GetKey(KeyCode.T))
            {
                foreach (var c in _app.Components.Initialized)
                {
                    if (c is Unity.Components.RenderComponent && !(c is Unity.Components.TerrainRenderComponent))
                        (c as Unity.Components.RenderComponent).Priority = Unity.Components.GameComponent.UpdatePriority.Never;
                    else if (c is TacticalRenderComponent)
                        (c as TacticalRenderComponent).Priority = GameComponent.UpdatePriority.Never;
                }
            }
        }

        #endregion

        /// <summary>
        /// Own-team units under a local human player get MoveUnitInputMode; any other unit gets
        /// UnitInputMode. A null unit (deselection) stops the current input mode.
        /// </summary>
        void UnitManager_OnUnitSelected(object sender, Core.Units.UnitEventArgs.UnitEventArgs e)
        {
            Unit unit = e.Unit;
            if (unit != null)
            {
                if (_app.Game.Processor.CurrentPlayer.Team == unit.Team && _app.Game.Processor.CurrentPlayer.PlayerType == Core.Game.PlayerType.LocalHuman)
                {
                    _app.Input.startInputMode(new MoveUnitInputMode(unit, _app.Game.Units, _app.Game.Map));
                }
                else
                {
                    _app.Input.startInputMode(new UnitInputMode(unit, _app.Game.Units, _app.Game.Map));
                }
            }
            else
            {
                _app.Input.StopInputMode();
            }
        }


    }
}
