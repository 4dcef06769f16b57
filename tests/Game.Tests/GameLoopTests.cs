/*
 * Exercises the running game end to end through the shared RunningGame host. Each test starts a
 * map or works on the application's managers, drives the engine with injected input, orders and
 * frames, then asserts on the game state, the events raised and the files stored. Most checks wait
 * for the order dispatcher to empty before reading state, because orders run over several frames.
 * Many tests rely on the Hot Seat map's content, such as units 1 and 2 and the mission targets
 * named win and crates. Event handlers are attached before the call that raises them, sometimes
 * before StartMap itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Input;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The game loop: the application, new games and turns, input, missions, dialogs,
    /// variables and the game log, settings, translation, help, the profile, notifications and the
    /// inventory.
    /// </summary>
    public class GameLoopTests
    {
        /// <summary>
        /// Reads RunningGame.App on every access, so each test uses whatever application the shared
        /// host holds at that moment.
        /// </summary>
        private static GameApplication App
        {
            get { return RunningGame.App; }
        }

        /// <summary>
        /// Resolved through App on each access rather than stored, so it follows whatever game the
        /// application currently holds.
        /// </summary>
        private static GameInstance Game
        {
            get { return App.Game; }
        }

        /// <summary>
        /// Builds an in-memory serializer over an XML string whose root element is named by root;
        /// the loaders below read their sections from it.
        /// </summary>
        private static IGraphSerializer Xml(string xml, string root)
        {
            return ResourceManager.CreateSerializer(xml, root);
        }

        [Fact]
        public void TheGameWaitsWhileAComponentLoads()
        {
            RunningGame.StartMap("Hot Seat");
            // While this component exists and reports it is still loading, the end-turn order
            // injected below must stay queued.
            var loading = new GameObject("slow").AddComponent<SlowComponent>();
            EngineLoop.RunFrames(2);
            // The end-turn order goes in through the input manager, as a player's would, two
            // frames after the component was added.
            RunningGame.App.Input.InjectOrder(new PlayerOrder(Game.Processor, PlayerOrder.ActionType.EndTurn));
            EngineLoop.RunFrames(5);
            // Five frames later the order is still waiting, because the component still reports
            // loading.
            Assert.False(Game.OrderDispatcher.IsEmpty);
            loading.Done = true;
            // Once Done is set, the dispatcher is expected to drain within the limit of 100 passed
            // to RunUntil.
            Assert.True(RunningGame.RunUntil(() => Game.OrderDispatcher.IsEmpty, 100));
            // The component is destroyed and one frame is run so it does not stay in the scene for
            // later tests that share the running game.
            UnityEngine.Object.Destroy(loading.gameObject);
            EngineLoop.RunFrames(1);
        }

        /// <summary>
        /// A game component whose loading state the test controls: IsLoadingComplete simply returns
        /// Done.
        /// </summary>
        public class SlowComponent : Unity.Components.GameComponent
        {
            /// <summary>
            /// Starts false and is public, so the test can end the loading from outside.
            /// </summary>
            public bool Done;

            public override bool IsLoadingComplete
            {
                get { return Done; }
            }
        }

        [Fact]
        public void TurnsCycleThroughBothLocalPlayersWithTheirEvents()
        {
            var events = new List<string>();
            // Attached before StartMap so that the game-start event and the first round and turn
            // events are caught.
            Game.Processor.GameStarted += (s, e) => events.Add("game");
            Game.Processor.RoundStarted += (s, e) => events.Add("round");
            Game.Processor.TurnStarted += (s, e) => events.Add("start" + e.Player.Team);
            Game.Processor.TurnEnded += (s, e) => events.Add("end" + e.Player.Team);
            Game.Processor.RoundEnded += (s, e) => events.Add("roundend");
            RunningGame.StartMap("Hot Seat");
            Assert.True(Game.Processor.IsHotSeat());
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            // SkipWhile drops anything logged before the game event. The two EndTurn calls end
            // team 1's and then team 2's turn, which closes round 1 and opens round 2 with team 1,
            // giving these nine entries.
            Assert.Equal(new[] { "game", "round", "start1", "end1", "start2", "end2", "roundend", "round", "start1" }, events.SkipWhile(e => e != "game").Take(9));
            // After one full round of both players the counter reads 2.
            Assert.Equal(2, Game.Processor.CurrentRound);
        }

        [Fact]
        public void ClicksInMoveInputBecomeMoveAndAttackOrders()
        {
            RunningGame.StartMap("Hot Seat");
            var tank = Game.Units.GetUnit(1);
            // Selecting a unit puts the input manager into the move mode checked next.
            Game.Units.SelectUnit(tank);
            Assert.IsType<MoveUnitInputMode>(App.Input.GetInputMode());
            // Hover, press and release together make one click on (5,3); the move it creates runs
            // over several frames, hence RunUntil.
            App.Input.injectMouseOverHex(new Hex(5, 3));
            App.Input.injectMouseDown(InputManager.MouseFunction.INTERACT);
            App.Input.injectMouseUp(InputManager.MouseFunction.INTERACT);
            Assert.True(RunningGame.RunUntil(() => Game.OrderDispatcher.IsEmpty && tank.Placement.Position == new Hex(5, 3)));

            // A team 2 scout is spawned next to the tank's new hex, and one frame is run before
            // the tank is selected again.
            var enemy = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "scout", 2, new Hex(6, 3), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            Game.Units.SelectUnit(tank);
            // In the same mode, a click on an enemy's hex gives an attack instead of a move; the
            // scout's lost hitpoints prove it.
            App.Input.injectMouseOverHex(new Hex(6, 3));
            App.Input.injectMouseDown(InputManager.MouseFunction.INTERACT);
            App.Input.injectMouseUp(InputManager.MouseFunction.INTERACT);
            RunningGame.RunUntil(() => Game.OrderDispatcher.IsEmpty);
            var health = enemy.Modules.FindFirst<HealthModule>();
            Assert.True(health.Hitpoints < health.MaxHitpoints);
        }

        /// <summary>
        /// Starts the mode as the unit's action buttons do and clicks the field.
        /// </summary>
        private static void Click(InputMode mode, Hex field, bool releasedOffMap = false)
        {
            App.Input.startInputMode(mode);
            App.Input.injectMouseOverHex(field);
            // The hex is hovered first and the hover then cleared, so the mode has seen a valid
            // field but the press and release happen over none.
            if (releasedOffMap)
                App.Input.injectMouseOverHex(null);
            App.Input.injectMouseDown(InputManager.MouseFunction.INTERACT);
            App.Input.injectMouseUp(InputManager.MouseFunction.INTERACT);
            // Waits for any order the click made before stopping the mode, so the next call starts
            // with an empty dispatcher.
            RunningGame.RunUntil(() => Game.OrderDispatcher.IsEmpty);
            App.Input.StopInputMode(mode);
        }

        [Fact]
        public void ClicksInUnloadMoveOutLayMineAndOrbitalSupportModesBecomeTheirOrders()
        {
            RunningGame.StartMap("Hot Seat");
            // Both new team 1 units are spawned, then one frame is run before they are used.
            var transporter = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "transporter", 1, new Hex(5, 5), SegmentDirection.North);
            var layer = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "minelayer", 1, new Hex(9, 4), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            var scout = Game.Units.GetUnit(2);
            var tank = Game.Units.GetUnit(1);
            // Moving the scout onto the transporter's hex loads it, as the HasLoaded check below
            // confirms; the tank waits on the next hex.
            RunningGame.Move(scout, new Hex(5, 5));
            RunningGame.Move(tank, new Hex(5, 4));
            // Two EndTurn calls bring the turn back to team 1.
            RunningGame.EndTurn();
            RunningGame.EndTurn();

            // A button released off the map, after a valid hex was hovered, gives no order.
            Click(new UnloadUnitInputMode(scout, transporter, Game.Map), new Hex(6, 6), releasedOffMap: true);
            Assert.True(transporter.Modules.FindFirst<ContainerModule>().HasLoaded(scout));
            // The same click with a normal release unloads the scout onto (6,6).
            Click(new UnloadUnitInputMode(scout, transporter, Game.Map), new Hex(6, 6));
            Assert.Equal(new Hex(6, 6), scout.Placement.Position);
            // The tank now enters the transporter, and after another round it is moved out to
            // (7,4).
            RunningGame.Move(tank, new Hex(5, 5));
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            Click(new MoveOutUnitInputMode(tank, transporter, Game.Map), new Hex(7, 4));
            Assert.Equal(new Hex(7, 4), tank.Placement.Position);
            // The minelayer stands at (9,4) and lays on (9,5): the off-map release leaves that hex
            // empty, and a normal click puts a unit with the template mine there.
            Click(new LayMineInputMode(layer, Game.Map), new Hex(9, 5), releasedOffMap: true);
            Assert.Null(Game.Map.Units[new Hex(9, 5)]);
            Click(new LayMineInputMode(layer, Game.Map), new Hex(9, 5));
            Assert.Equal("mine", Game.Map.Units[new Hex(9, 5)].Template.Name);

            // The orbital support mode starts with no hex hovered.
            App.Input.injectMouseOverHex(null);
            // Counts team 1's units on the map. The drop is expected to place four more, within
            // the limit of 2000.
            System.Func<int> onMap = () => Game.Units.GetUnitsOfTeam(1).Count(u => u.Placement.IsOnMap);
            int before = onMap();
            Click(new Core.Missions.Abilities.OrbitalSupportInputMode(Game, 1), new Hex(7, 2));
            Assert.True(RunningGame.RunUntil(() => onMap() == before + 4, 2000));
            // At least one dropped light tank lands within two hexes of the clicked field.
            Assert.Contains(Game.Units.GetUnitsOnMap(), u => u.Template.Name == "lighttank" && u.Placement.Position.Distance(new Hex(7, 2)) <= 2);

            // Only a tank in the corner can still move, one field: fewer legal hexes than the squad's four, so none drops.
            foreach (var unit in Game.Units.GetUnitsOfTeam(1))
                unit.Properties.Set("movementPoints", 0f);
            var cornered = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "tank", 1, new Hex(1, 1), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            cornered.Properties.Set("movementPoints", 10f);
            before = onMap();
            Click(new Core.Missions.Abilities.OrbitalSupportInputMode(Game, 1), new Hex(2, 1));
            // RunUntil is expected to reach its limit of 500: the count never changes.
            Assert.False(RunningGame.RunUntil(() => onMap() != before, 500));
        }

        [Fact]
        public void MissionTargetsChangeAndAWinningOneEndsTheMissionWithBadges()
        {
            RunningGame.StartMap("Hot Seat");
            var mission = Game.Mission;
            // This map has badges enabled, capped at 12 rounds.
            Assert.True(mission.Badges.Active);
            Assert.Equal(12, mission.Badges.MaxRounds);
            var changes = new List<MissionTarget>();
            mission.MissionTargetChanged += (s, e) => changes.Add(e.MissionTarget);
            // Two changes of the crates variable make at least one change event that names the
            // crates target.
            Game.Variables.SetValue("crates", 1);
            Game.Variables.SetValue("crates", 2);
            Assert.Contains(changes, t => t.Name == "crates");

            // A factory made in play for team 1 is its own, not one to conquer.
            var conquer = new ConquerUnit { Team = 1, UnitFilter = new Core.Units.Filter.UnitFilter { TemplateName = "factory" } };
            mission.AddMissionTarget(conquer);
            var own = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "factory", 1, new Hex(6, 2), SegmentDirection.North);
            // The target's Conquerable list must not take the id of a factory that team 1 itself
            // spawned.
            Assert.DoesNotContain(own.Id, conquer.Conquerable);

            MissionEndEventArgs end = null;
            int ends = 0;
            // The handler counts ends, so a second end of the mission would show as 2.
            mission.MissionEnded += (s, e) => { end = e; ends++; };
            // Setting the win target to Success ends the mission at once: the handler has already
            // run by the next assertion.
            mission.MissionTargets.Single(t => t.Name == "win").State = MissionTarget.MissionState.Success;
            Assert.NotNull(end);
            Assert.IsType<MissionSucceded>(end.MissionEnd);
            // A target changing after the end does not end the mission again.
            mission.MissionTargets.Single(t => t.Name == "crates").State = MissionTarget.MissionState.Failure;
            Assert.Equal(1, ends);
        }

        [Fact]
        public void DialogsRunTheirNodesTransitionsAndActions()
        {
            RunningGame.StartMap("Hot Seat");
            // The briefing dialog: hello sets greeted on entry and follows up to orders; orders
            // has transition 1 to bye, which sets skipped.
            new DialogLoader(Game.Dialogs.Repository).LoadMap(Xml(@"<dialogs><dialog name='briefing' start='hello'>
  <node name='hello' text='dialog_hello' followup='orders'><onEnter><action type='SetVariable' variable='greeted' value='1' /></onEnter></node>
  <node name='orders' text='dialog_orders'>
    <transition id='1' target='bye' text='dialog_skip'><actions><action type='SetVariable' variable='skipped' value='1' /></actions></transition></node>
  <node name='bye' text='dialog_bye' />
</dialog></dialogs>", "dialogs"));
            bool stopped = false;
            Game.Dialogs.DialogStopped += (s, e) => stopped = true;
            // Stopping before any dialog has started does nothing.
            Game.Dialogs.StopDialog();
            Assert.False(stopped);
            // Starting the dialog enters hello and runs its onEnter action immediately.
            Game.Dialogs.StartDialog("briefing");
            var dialog = Game.Dialogs.CurrentDialog;
            Assert.Equal("hello", dialog.CurrentNode.Name);
            Assert.Equal(1, Game.Variables.GetValue<int>("greeted"));
            Assert.Equal("orders", dialog.MoveToFollowUp().Name);
            // The transition is chosen by its id, 1, and runs its actions as it is taken.
            Assert.Equal("bye", dialog.TakeTransition(1).Name);
            // Stopping a started dialog raises DialogStopped and leaves the dialog Exhausted.
            Game.Dialogs.StopDialog();
            Assert.True(stopped);
            Assert.True(dialog.Exhausted);
            Assert.Equal(1, Game.Variables.GetValue<int>("skipped"));
            // Reset, as its action does, the stopped dialog starts again at its first node.
            dialog.Reset();
            Game.Dialogs.StartDialog("briefing");
            Assert.Equal("hello", dialog.CurrentNode.Name);
        }

        [Fact]
        public void VariablesRaiseChangesAndTheGameLogCountsRounds()
        {
            RunningGame.StartMap("Hot Seat");
            var changes = new List<object>();
            Game.Variables.OnValueChanged += (s, e) => changes.Add(e.value);
            Game.Variables.SetValue("score", 1);
            // Of the two sets, only the one to 4 raises OnValueChanged, as the expected list
            // shows.
            Game.Variables.SetValue("score", 4);
            Assert.Equal(4, Game.Variables.GetValue<int>("score"));
            Assert.Equal(new object[] { 4 }, changes);

            // One round of two turns adds one entry to the log, and the current round holds one
            // state per team, two here.
            int rounds = Game.GameLog.Rounds.Count();
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            Assert.Equal(rounds + 1, Game.GameLog.Rounds.Count());
            Assert.Equal(2, Game.GameLog.CurrentRound.TeamStates.Count);
        }

        [Fact]
        public void SettingsSaveToAndLoadFromTheSettingsFile()
        {
            var settings = App.Settings;
            // Registers a setting named Test Flag in the Game section with a default of false.
            var flag = settings.InitBool("Test Flag", "Game", false);
            Assert.False(flag.Value);
            flag.Value = true;
            settings.Save();
            // Cleared in memory after saving, so only Load can bring back the saved true.
            flag.Value = false;
            settings.Load();
            Assert.True(settings.GetBool("Test Flag").Value);
            // The file holds one name;value line per setting in the app-local data folder.
            Assert.Contains(File.ReadAllLines(Path.Combine(App.Config.AppLocalDataPath, "settings.txt")), l => l == "Test Flag;True");
        }

        [Fact]
        public void TranslationFallsBackAndUsesMapTexts()
        {
            var i18n = App.I18n;
            Assert.Equal("Telit", i18n.Translate("faction_telit"));
            // An unknown key comes back unchanged.
            Assert.Equal("unknown_key", i18n.Translate("unknown_key"));
            // The playerName placeholder is filled from the pair's value.
            Assert.Equal("Yerla is playing", i18n.Translate("notification_otherPlayersTurn", new KeyValuePair<string, string>("playerName", "Yerla")));
            Assert.Contains(i18n.AvailableLanguages, l => l.Name == "English");
            ((IConfigurableMapTranslationManager)App.MapTranslationManager).TextsByLanguageByKey["map_title"] = new Dictionary<string, string> { { "en", "The Pass" } };
            Assert.Equal("The Pass", i18n.Translate("map_title"));
        }

        [Fact]
        public void HelpEntriesUnlockAreReadAndTheProfileKeepsThem()
        {
            RunningGame.StartMap("Hot Seat");
            var help = App.HelpManager;
            // Read state is cleared first, so entry 1 starts unread whatever earlier tests did.
            help.ResetReadTutorials();
            Assert.Contains(help.GetTutorialEntries(), e => e.TutorialID == 1);
            help.UnlockTutorialEntry(1);
            Assert.Contains(help.GetUnreadTutorialEntries(), e => e.TutorialID == 1);
            help.MarkTutorialEntryAsRead(1);
            Assert.DoesNotContain(help.GetUnreadTutorialEntries(), e => e.TutorialID == 1);
            string shown = null;
            // The handler reads the name attribute of the message data, so the test sees which
            // message was shown.
            help.OnShowTextMessage += (s, e) => shown = e.data.GetAttribute("name", "");
            help.ShowTextMessage("welcome");
            Assert.Equal("welcome", shown);
            bool ended = false;
            help.OnBasicTutorialEnd += (s, e) => ended = true;
            // Loads a tutorial section that names entry 100 into the help manager.
            help.LoadMap(Xml("<tutorial entry='100' />", "tutorial"));
            // A save that names the step continues its chain once the loaded game starts.
            var save = App.SaveGameManager.CreateSavegame("tutorial step");
            var handler = (GalsaNia.BW.Game.Unity.GameStateHandler)App.StateHandler;
            handler.LoadGame(save.GameState, save.CampaignId, save.CampaignNodeId, save.MapGuid);
            EngineLoop.RunUntil(() => !handler.Loading, 1000);
            // Ending the basic tutorial raises OnBasicTutorialEnd at once.
            help.EndBasicTutorial();
            Assert.True(ended);

            // The read state survives saving, resetting and loading the profile, so entry 1 stays
            // read.
            App.Profiles.SaveProfile();
            help.ResetReadTutorials();
            App.Profiles.LoadProfile();
            Assert.DoesNotContain(help.GetUnreadTutorialEntries(), e => e.TutorialID == 1);
        }

        [Fact]
        public void TheProfileKeepsCampaignsScoresInventoryAndLogin()
        {
            App.Profiles.CurrentProfile.LastEmail = "player@example.invalid";
            App.Profiles.CurrentProfile.LastLoginToken = "token-1";
            App.InventoryManager.UnlockInventoryUnit("tank", "AB");
            App.HighScoreManager.addScore(new System.Guid("9e8d7c6b-5a49-4382-9170-abcdef012345"), 77, System.DateTime.Now);
            App.Profiles.SaveProfile();
            // The token is cleared in memory so only the saved profile can restore it.
            App.Profiles.CurrentProfile.LastLoginToken = null;
            App.Profiles.LoadProfile();
            Assert.Equal("token-1", App.Profiles.CurrentProfile.LastLoginToken);
            Assert.Equal("player@example.invalid", App.Profiles.CurrentProfile.LastEmail);
            Assert.Contains("AB", App.InventoryManager.InventoryUnits["tank"]);
            Assert.Contains(App.HighScoreManager.getScores(new System.Guid("9e8d7c6b-5a49-4382-9170-abcdef012345")), s => s.value == 77);
        }

        [Fact]
        public void NotificationsTellWhoseTurnItIsAndOfGoals()
        {
            var messages = new List<string>();
            // Attached before StartMap so the goal messages shown at the start of the game are
            // caught.
            App.Notification.NotificationChanged += (s, e) => messages.Add(e.Notification.Message);
            RunningGame.StartMap("Hot Seat");
            Assert.Contains(messages, m => m.StartsWith("New goal"));
            RunningGame.EndTurn();
            // Either turn message is accepted after one EndTurn.
            Assert.Contains(messages, m => m == "Your turn" || m.EndsWith("is playing"));
            Game.Mission.MissionTargets.Single(t => t.Name == "win").State = MissionTarget.MissionState.Success;
            Assert.Contains(messages, m => m.Contains("Goal achieved"));
        }

        [Fact]
        public void AChallengeWonInPlayRecordsItsScore()
        {
            RunningGame.StartMap("Challenge One");
            bool ended = false;
            Game.Mission.MissionEnded += (s, e) => ended = true;
            var tank = Game.Units.GetUnit(1);
            var turret = Game.Units.GetUnit(2);
            // The damage is the turret's hitpoints minus one, which leaves it with 1 hitpoint so a
            // single attack destroys it.
            turret.Modules.FindFirst<HealthModule>().ApplyDamage(null, turret.Modules.FindFirst<HealthModule>().Hitpoints - 1);
            RunningGame.Move(tank, new Hex(5, 3));
            RunningGame.Play(new UnitInteractOrder(tank, turret));
            Assert.True(RunningGame.RunUntil(() => ended, 300));
            // The win is recorded as a score of 100 under the map's GUID.
            Assert.Contains(App.HighScoreManager.getScores(App.StateHandler.MapGuid), s => s.value == 100);
        }

        [Fact]
        public void InventoryUnitsUnlockAtTheMissionsEndAndArePlacedUpToAMight()
        {
            RunningGame.StartMap("Hot Seat");
            var veteran = Game.Units.GetUnit(1);
            var experience = veteran.Modules.FindFirst<ExperienceModule>();
            // Two grants of 5 experience are made before the two upgrades A1 and B1 are ordered.
            experience.GrantExperience(5);
            experience.GrantExperience(5);
            RunningGame.Play(new UpgradeOrder(veteran, "A1"));
            RunningGame.Play(new UpgradeOrder(veteran, "B1"));
            // Cleared so that only the mission's end can add the tank entry checked next.
            App.InventoryManager.InventoryUnits.Clear();
            Game.Mission.EndMission(new MissionSucceded(1));
            Assert.True(App.InventoryManager.InventoryUnits.ContainsKey("tank"));

            int requested = 0;
            App.InventoryManager.PlaceInventoryUnitsRequested += (s, e) => requested = e.MaxMight;
            // The might limit passed in reaches the PlaceInventoryUnitsRequested handlers as
            // MaxMight, 20 here.
            App.InventoryManager.PlaceInventoryUnits(20);
            Assert.Equal(20, requested);
        }
    }
}
