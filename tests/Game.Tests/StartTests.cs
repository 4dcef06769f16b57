/*
 * Tests for the shared running application's start-up, starting and playing maps, restarting,
 * leaving and loading games, custom scenes, and what selecting a unit does to input. Every test
 * uses the one application held by RunningGame.App, so the state one test leaves behind is the
 * state the next test starts from. Each call that changes the state handler's scene is followed by
 * running engine frames until Handler.Loading clears, and only then is the new state asserted.
 */
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Input;
using GalsaNia.BW.Game.Host;
using GalsaNia.BW.Game.Unity;
using GalsaNia.BW.Game.Unity.Components;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The start: Starter's first frame, starting, leaving and loading maps, the sync check
    /// and Starter's unit-selection handler.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Casts the application's state handler to GameStateHandler to reach Progress, Loading and
        /// CurrentState; the cast throws if the handler is of another type.
        /// </summary>
        private static GameStateHandler Handler
        {
            get { return (GameStateHandler)RunningGame.App.StateHandler; }
        }

        [Fact]
        public void FirstUpdateRunsInitAndASecondStarterDestroysItself()
        {
            // By the time any test runs, the first update has loaded the manifest, translations,
            // maps, campaigns, version and settings, and the handler is in place.
            var app = RunningGame.App;
            Assert.True(app.Manifest.UnitTemplates.Contains("tank"));
            Assert.True(app.Manifest.GroundDefs.Contains(5));
            Assert.Equal("Telit", app.I18n.Translate("faction_telit"));
            Assert.NotNull(Program.FindMap("Skirmish"));
            Assert.Contains(app.CampaignManager.GetCampaigns(), c => c.CampaignId == 1);
            Assert.Equal("1.0.0", GameApplication.Version.Trim());
            Assert.NotNull(Handler);
            Assert.NotNull(app.Settings.GetBool("Display FPS"));

            // A second Starter added after start-up is gone after one frame: Unity's overloaded ==
            // makes a destroyed object compare equal to null, and the application instance is
            // unchanged.
            var second = new GameObject("Starter again").AddComponent<Starter>();
            EngineLoop.RunFrames(1);
            Assert.True(second == null);
            Assert.Same(app, GameApplication.Instance);
        }

        [Fact]
        public void SkirmishIsPlayedByTheComputerToTheMissionsEndWithEveryOrderHashed()
        {
            var app = RunningGame.App;
            bool ended = false, telitWon = false;
            int unhashed = 0;
            // Subscribed before the map starts, so that every order is checked. It counts orders
            // whose Hash differs from the game's state hash at the moment they are dequeued, so
            // zero at the end means every order matched.
            app.Game.OrderDispatcher.OnOrderDequeued += (s, e) => { if (e.Order.Hash != app.Game.GetStateHash()) unhashed++; };

            RunningGame.StartMap("Skirmish");
            // Listens after the game's own listeners, the sound manager's among them.
            app.Game.Mission.MissionEnded += (s, e) => { telitWon = e.MissionEnd.IsTeamVictorious(1); ended = true; };
            Assert.InRange(Handler.Progress, 0.9f, 1f);
            // Gives up after the bound of 6000 and fails with the message if the mission has not
            // ended by then.
            Assert.True(RunningGame.RunUntil(() => ended, 6000), "the mission did not end");
            Assert.Equal(0, unhashed);
            Assert.True(telitWon);
            // Team 1 has won and team 2 has no units left.
            Assert.Empty(app.Game.Units.GetUnitsOfTeam(2));
        }

        [Fact]
        public void RestartLeaveLoadASaveAndACustomScene()
        {
            var app = RunningGame.App;
            RunningGame.StartMap("Hot Seat");
            var tank = app.Game.Units.GetUnit(1);
            Assert.Equal(new Hex(3, 3), tank.Placement.Position);
            // The save holds the tank at (3,3) and is loaded after the leave below.
            var save = app.SaveGameManager.CreateSavegame("before restart");

            Handler.RestartGame();
            // Waits until loading has finished and unit 1 exists again, and only then counts the
            // restarted map's units.
            EngineLoop.RunUntil(() => !Handler.Loading && app.Game.Units.GetUnit(1) != null, 1000);
            Assert.Equal("ingame", Handler.CurrentState);
            Assert.Equal(4, app.Game.Units.GetUnitsOnMap().Count());

            Handler.LeaveGame();
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.Equal("start", Handler.CurrentState);
            Assert.Empty(app.Game.Units.GetUnitsOnMap());

            // Loading takes the save's state, campaign and node ids and map guid, and brings back
            // both players and the tank at (3,3).
            Handler.LoadGame(save.GameState, save.CampaignId, save.CampaignNodeId, save.MapGuid);
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.Equal(new Hex(3, 3), app.Game.Units.GetUnit(1).Placement.Position);
            Assert.Equal(2, app.Game.Processor.GetPlayers().Count());

            Handler.LoadCustomScene("credits");
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.Equal("credits", Handler.CurrentState);
            Handler.LeaveCustomScene();
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.Equal("start", Handler.CurrentState);
        }

        [Fact]
        public void SelectingAUnitStartsMoveOrInspectInputAndDebugKeysAct()
        {
            var app = RunningGame.App;
            RunningGame.StartMap("Hot Seat");
            int team = app.Game.Processor.CurrentPlayer.Team;
            // own is the current player's first unit, and other is the first unit on the map from
            // any other team.
            var own = app.Game.Units.GetUnitsOfTeam(team).First();
            var other = app.Game.Units.GetUnitsOnMap().First(u => u.Team != team);

            app.Game.Units.SelectUnit(own);
            Assert.IsType<MoveUnitInputMode>(app.Input.GetInputMode());
            app.Game.Units.SelectUnit(other);
            Assert.IsType<UnitInputMode>(app.Input.GetInputMode());
            app.Game.Units.SelectUnit(null);
            // IsNotType checks the exact type, so after deselection the mode is anything except
            // exactly UnitInputMode.
            Assert.IsNotType<UnitInputMode>(app.Input.GetInputMode());

            // The mode is restored in finally because later tests run on the same application.
            var mode = app.Mode;
            app.Mode = GameApplication.ApplicationMode.Debug;
            try
            {
                // P and T are held for one frame in debug mode. Afterwards every render component
                // except the single terrain one has priority Never. The keys are released in
                // finally.
                UnityEngine.Input.Press(KeyCode.P);
                UnityEngine.Input.Press(KeyCode.T);
                EngineLoop.RunFrames(1);
                var renderers = app.Components.Initialized.OfType<RenderComponent>().ToList();
                Assert.NotEmpty(renderers);
                Assert.All(renderers.Where(r => !(r is TerrainRenderComponent)), r => Assert.Equal(GameComponent.UpdatePriority.Never, r.Priority));
                Assert.NotEqual(GameComponent.UpdatePriority.Never, renderers.OfType<TerrainRenderComponent>().Single().Priority);
            }
            finally
            {
                UnityEngine.Input.Release(KeyCode.P);
                UnityEngine.Input.Release(KeyCode.T);
                app.Mode = mode;
            }
        }
    }
}
