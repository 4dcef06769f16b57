/*
 * Drives scene changes and shows a loading screen while they run. The public start, load, leave
 * and custom-scene methods ignore calls while Loading is true; otherwise they store what the next
 * scene needs and call goToLevel, which starts the levelChange coroutine. That coroutine leaves a
 * running game, deinitializes components, loads the scene asynchronously, waits for pending
 * components, then starts or loads the stored game or begins a cutscene, moving Progress from 0 to
 * 1. OnGUI draws the background, progress bar and a random tip while Loading is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Unity.Behaviours;
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity
{
    public class GameStateHandler : MonoBehaviour, IApplicationStateHandler
    {
        /// <summary>
        /// Name of the scene last requested; it changes at the start of levelChange, before the
        /// load finishes.
        /// </summary>
        public string CurrentState
        {
            get { return _currentState; }

        }
        /// <summary>
        /// Set by goToLevel and cleared at the end of levelChange; while it is true every public
        /// entry point returns at once and OnGUI draws the loading screen.
        /// </summary>
        public bool Loading { get; set; }
        /// <summary>
        /// Loading fraction from 0 to 1: the scene load fills the first half and component
        /// initialization the second.
        /// </summary>
        public float Progress { get; set; }

        /// <summary>
        /// Null means the stored state is loaded as a saved game rather than started fresh with
        /// these players.
        /// </summary>
        IEnumerable<Player> _players;
        IGraphSerializer _gameState;
        bool _levelLoaded = false;
        string _currentState;
        GameApplication _app;
        AsyncOperation _asyncLoad;
        bool _showWindowDone = false;
        public Texture Background;
        public Texture ProgressBar;
        public Texture ProgressBarBack;
        public Texture TipBackground;
        /// <summary>
        /// Seed passed to StartGame; zero for offline starts and set only by StartOnlineGame.
        /// </summary>
        private uint _seed;
        private bool _onlineGame;

        public int CampaignId { get; set; }
        public int CampaignNodeId { get; set; } 
        public Guid MapGuid { get; set; }


        public SceneStartupInfo StartupInfo { get; set; }


        void Awake()
        {
            // Keeps this handler alive across scene loads, so the levelChange coroutine and the
            // loading screen survive the switch.
            DontDestroyOnLoad(gameObject);
        }

        void Update()
        {

        }

        void OnLevelWasLoaded(int level)
        {
            Logger.Log("Level was Loaded", LogLevel.Log);
            _levelLoaded = true;
        }

        public void StartGame(IGraphSerializer gameState, IEnumerable<Player> players, int campaignId, int campaignNodeId, Guid mapGuid)
        {
            if (Loading == true)
            {
                return;
            }

            CampaignId = campaignId;
            CampaignNodeId = campaignNodeId;
            MapGuid = mapGuid;

            _gameState = gameState;
            _players = players;
            // Offline starts use seed zero and skip the multiplayer steps in startPendingGame.
            _seed = 0;
            _onlineGame = false;
            goToLevel("ingame");
        }

        public void StartOnlineGame(IGraphSerializer gameState, IEnumerable<Player> players, uint seed)
        {
            if (Loading == true)
            {
                return;
            }

            // Online games use -1 for both campaign ids and keep the previous MapGuid.
            CampaignId = -1;
            CampaignNodeId = -1;

            _gameState = gameState;
            _players = players;
            _seed = seed;
            _onlineGame = true;
            goToLevel("ingame");
        }

        public void LoadGame(IGraphSerializer gameState, int campaignId, int campaignNodeId, Guid mapGuid)
        {
            if (Loading == true)
            {
                return;
            }

            CampaignId = campaignId;
            CampaignNodeId = campaignNodeId;
            MapGuid = mapGuid;

            _gameState = gameState;
            // Null players make startPendingGame call LoadMapState instead of StartGame.
            _players = null;
            _onlineGame = false;

            goToLevel("ingame");
        }

        public void LoadOnlineGame(IGraphSerializer gameState)
        {
            if (Loading == true)
            {
                return;
            }

            CampaignId = -1;
            CampaignNodeId = -1;

            _gameState = gameState;
            _players = null;
            _onlineGame = true;

            goToLevel("ingame");
        }

        /// <summary>
        /// Restarts the current map from its stored map data: the descriptor is read first, the
        /// data arrives through the callback, and StartGame then runs with the descriptor's players
        /// and the saved campaign ids, repeating its own Loading check.
        /// </summary>
        public void RestartGame()
        {
            if (Loading == true)
            {
                return;
            }

            MapDescriptor desc = GameApplication.Instance.MapRepository.GetMapByGuid(MapGuid);

            GameApplication.Instance.MapRepository.GetMapDataByGuid(MapGuid, delegate(MapData mapData)
            {
                _gameState = mapData.Data;
                StartGame(_gameState, desc.GetPlayers(GameApplication.Instance.I18n), CampaignId, CampaignNodeId, MapGuid);
            });
        }

        /// <summary>
        /// Runs once the ingame scene's components are ready. With players it starts a new game
        /// with the stored seed; without them it loads the "map" child of the saved state and
        /// resumes the processor, refreshing online player names first. Online games then start the
        /// multiplayer session, resetting the order dispatcher to 1 only for fresh starts.
        /// </summary>
        private void startPendingGame()
        {
            if (_players != null)
            {
                _app.Game.StartGame(_gameState, _players, _seed);
            }
            else
            {
                _app.Game.LoadMapState(_gameState.GetChildNode("map"));
                if (_onlineGame)
                {
                   _app.Multiplayer.CurrentOnlineGame.UpdatePlayerNames();
                }

                _app.Game.Processor.StartAfterLoad();
            }

            if (_onlineGame)
            {
                if (_players != null)
                {
                    _app.Game.OrderDispatcher.Reset(1);
                }
                _app.Multiplayer.CurrentOnlineGame.Start();
            }
        }

        public void LeaveGame()
        {
            if (Loading == true)
            {
                return;
            }

            goToLevel("start");
        }

        public void LoadCustomScene(String sceneName)
        {
            if (Loading == true)
            {
                return;
            }

            this.goToLevel(sceneName);
        }

        public void LeaveCustomScene()
        {
            if (Loading == true)
            {
                return;
            }

            goToLevel("start");
        }

        /// <summary>
        /// Loading is set before the coroutine starts, so further calls in the same frame are
        /// rejected.
        /// </summary>
        void goToLevel(String level)
        {
            Loading = true;
            StartCoroutine(levelChange(level));
        }


        void SetProgress(float progress)
        {
            Progress = progress;
        }

        IEnumerator levelChange(String newLevel)
        {
            // Picks the tip OnGUI shows for this load; the upper bound of Next is exclusive, so
            // the index stays within _tips.
            System.Random random = new System.Random();
            tipNumber = random.Next(0, _tips.Length);
            SetProgress(0);
            // Each yield return null lets a frame pass, so OnGUI can draw the loading screen
            // between steps.
            yield return null;

            // Checked against the previous state before it is overwritten, so the game is only
            // left when the old scene was ingame.
            if (_currentState == "ingame")
            {
                _app.LeaveGame();
            }
            _currentState = newLevel;
            Debug.Log("new level is " + newLevel);
            yield return null;

            Debug.Log("destroy components");
            _app.Components.DeinitializeComponents();
            yield return null;

            _asyncLoad = Application.LoadLevelAsync(_currentState);

            // Scene loading fills the first half of the bar; e.g. an async progress of 0.9 shows
            // 0.45. The loop ends at 0.99, and isDone is then awaited separately.
            while (_asyncLoad.progress < 0.99)
            {
                SetProgress(_asyncLoad.progress * 0.5f);
                yield return null;
            }
            Debug.Log("progress durch");

            while (!_asyncLoad.isDone)
            {
                yield return null;
            }

            Debug.Log("Done!");
            _asyncLoad = null;

            // Second half of the bar: e.g. 3 pending or loading and 7 initialized give 0.5 + 0.5 *
            // 7 / 10 = 0.85. The math is float because 0.5f multiplies first, and the divisor is
            // at least the pending count, so it is never zero inside the loop.
            while (_app.Components.Pending.Count() > 0)
            {
                int loadingCount = Math.Max(_app.Components.Pending.Count(), _app.Components.Loading.Count());
                int initializedCount = _app.Components.Initialized.Count();
                int generalCount = loadingCount + initializedCount;
                SetProgress(0.5f + 0.5f * (generalCount - loadingCount) / generalCount);
                yield return null;
            }

            Debug.Log("show loadings screen in new scene");

            // The ingame scene starts or loads the stored game; any other scene starts a cutscene
            // if a CutsceneComponent exists.
            if (_currentState == "ingame")
            {
                this.startPendingGame();
            }
            else
            {
                CutsceneComponent cutsceneComponent = _app.Components.Find<CutsceneComponent>();
                if (cutsceneComponent)
                {
                    cutsceneComponent.StartCutscene();
                }
            }

            yield return null;

            // Cleared only after the game or cutscene has started, so entry points stay blocked
            // until then.
            Loading = false;
        }

        public void OnGUI()
        {
            if (Loading)
            {
                // The bar is centred horizontally, 150 pixels above the bottom edge.
                Vector2 start = new Vector2(
                    Screen.width / 2 - ProgressBarBack.width / 2,
                    Screen.height - 150);

                Vector2 border = new Vector2(4, 4);
                Vector2 elementSize = new Vector2(5, 0);

                // The background reaches 2 pixels past both the top and bottom edges.
                GUI.DrawTexture(new Rect(0, -2, Screen.width, Screen.height + 4), Background, ScaleMode.ScaleAndCrop);

                GUI.DrawTexture(new Rect(start.x,start.y,ProgressBarBack.width,ProgressBarBack.height),ProgressBarBack);
                GUI.DrawTexture(new Rect(start.x, start.y + 50, ProgressBarBack.width, TipBackground.height - 16), TipBackground);

                // The bar is three slices of the ProgressBar texture: a 5-pixel left cap, a middle
                // stretched to Progress times the inner width, and a 5-pixel right cap placed by
                // that same scaled width; e.g. a 400-pixel back at Progress 0.5 gives a middle of
                // (400 - 9) * 0.5 = 195.5 pixels.
                GUI.DrawTextureWithTexCoords(
                    new Rect(start.x + border.x, start.y + border.y, elementSize.x, ProgressBar.height),
                    ProgressBar,
                    new Rect(0f, 0f, elementSize.x / ProgressBar.width, 1f));

                GUI.DrawTextureWithTexCoords(
                    new Rect(start.x + border.x + elementSize.x, start.y + border.y, (ProgressBarBack.width - (border.x + elementSize.x)) * Progress, ProgressBar.height),
                    ProgressBar,
                    new Rect(elementSize.x / ProgressBar.width, 0f,
                        1f - (elementSize.x * 2) / ProgressBar.width, 1f));

                GUI.DrawTextureWithTexCoords(
                    new Rect(start.x + border.x + (ProgressBarBack.width - (border.x + elementSize.x)) * Progress, start.y + border.y, elementSize.x, ProgressBar.height),
                    ProgressBar,
                    new Rect(1f - elementSize.x / ProgressBar.width, 0f, elementSize.x / ProgressBar.width, 1f));

                // Remove(0, 2) drops the first two characters of the translated tip, then
                // RemoveBetween strips every bracketed span, brackets included.
                string tipText = GameApplication.Instance.I18n.Translate("loadscreen_tip")+": "
                    + GameApplication.Instance.I18n.Translate(_tips[tipNumber]).Remove(0, 2);
                tipText = RemoveBetween(tipText, '[', ']');


                GUIStyle tipStyle = new GUIStyle();

                tipStyle.normal.textColor = new Color32(0, 138, 222, 255);
                tipStyle.fixedWidth = 500;
                tipStyle.wordWrap = true;
                GUI.Label(new Rect(start.x + 23, start.y + 58, TipBackground.width - 40, TipBackground.height), tipText, tipStyle);
            }
        }

        private string RemoveBetween(string s, char begin, char end)
        {
            // Both delimiters are escaped and matched lazily, so "a [x] b [y]" becomes "a  b "
            // instead of losing the text between the spans.
            Regex regex = new Regex(string.Format("\\{0}.*?\\{1}", begin, end));
            return regex.Replace(s, string.Empty);
        }

        /// <summary>
        /// Translation keys for the loading-screen tips; tipNumber indexes this array.
        /// </summary>
        string[] _tips = {
                 "tutorial_entry45_text02",
                 "tutorial_entry45_text03",
                 "tutorial_entry45_text04",
                 "tutorial_entry45_text05",
                 "tutorial_entry45_text06",
            };

        int tipNumber;

        /// <summary>
        /// Must be called before any scene change, since levelChange and startPendingGame use _app
        /// without a null check.
        /// </summary>
        internal void SetApplication(GameApplication app)
        {
            _app = app;
        }
    }
}
