/*
 * Checks resource handling against the running application: manifest XML sections filling the
 * manifest's tables, a serializer tree packed to Base64 and back, save games and replays through
 * the save and replay managers and the GameStateHandler, the generic FileRepository's size-based
 * caching, and typed attribute reads and writes on serializer nodes. The save and replay tests
 * start the Hot Seat map, then wait on the handler's Loading flag before checking the reloaded
 * game.
 */
using System;
using System.IO;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.FileRepository;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Unity;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// Resources: manifests, packing, save games, replays, the file repository and the
    /// XML attribute conversion.
    /// </summary>
    public class ResourcesTests
    {
        /// <summary>
        /// Members numbered 0, 1 and 2, used to check enum attributes read by name and by number.
        /// </summary>
        private enum Facing { North, East, South }

        /// <summary>
        /// Cast to the Unity state handler, which provides LeaveGame, LoadGame and the Loading
        /// flag.
        /// </summary>
        private static GameStateHandler Handler
        {
            get { return (GameStateHandler)RunningGame.App.StateHandler; }
        }

        [Fact]
        public void ManifestSectionsReachTheirLoaders()
        {
            var app = RunningGame.App;
            // The manifest contains a ground with map id 7 and a minimap colour given as r,g,b,a,
            // a unit with an unknown action type, and an unknown section.
            app.Resources.LoadManifestXml(@"<battleworldsdata>
  <hexset><ground name='marsh' mapid='7' type='land' basetex='x' movecostid='7' jamfactor='10' minimapColor='1,2,3,255' /></hexset>
  <resolutionTable>attacker;light
cannon;10-20
</resolutionTable>
  <units><unit name='testrover' category='vehicle'><stats name='n' armorclass='light' /><build cost='1' time='1' /><movement cost='10' /><aspects /></unit>
    <unit name='badaction'><stats name='n' armorclass='light' /><build cost='1' time='1' /><movement cost='10' /><aspects /><action type='dance' /></unit></units>
  <mapobjects><mapobject name='testcrate' lifetime='2' /></mapobjects>
  <upgrades><upgrade name='testupgrade' icon='i' passive='true' /></upgrades>
  <unknownsection />
</battleworldsdata>");
            var manifest = app.Manifest;
            // The colour 1,2,3,255 is packed as 0xFF010203: alpha in the top byte, then red, green
            // and blue.
            Assert.Equal(0xFF010203u, manifest.GroundDefs.GetEntry(7).MinimapColor);
            Assert.Equal("light", manifest.UnitTemplates.GetEntry("testrover").ArmorClass);
            // The unit with the unrecognised action is not added to the templates.
            Assert.False(manifest.UnitTemplates.Contains("badaction"));
            Assert.Equal(2, manifest.MapObjectTemplates.GetEntry("testcrate").LifeTime);
            Assert.True(manifest.UnitUpgradeTemplates.Contains("testupgrade"));
        }

        [Fact]
        public void PackedDataUnpacksToTheSameTree()
        {
            var node = ResourceManager.CreateSerializer("<battleworldsdata><map width='3'><grounds>1|0 2|1</grounds></map></battleworldsdata>", "battleworldsdata");
            string packed = ResourceManager.PackBase64(node);
            var unpacked = ResourceManager.UnpackBase64(packed);
            // The round trip keeps both the whole tree and element text such as the grounds list.
            Assert.Equal(node.GetAsString(), unpacked.GetAsString());
            Assert.Equal("1|0 2|1", unpacked.GetChildNode("map/grounds").Text);
        }

        [Fact]
        public void SaveGamesAreWrittenListedAndResumeTheGame()
        {
            var app = RunningGame.App;
            RunningGame.StartMap("Hot Seat");
            var saves = app.SaveGameManager;
            RunningGame.Move(app.Game.Units.GetUnit(1), new Hex(4, 3));
            RunningGame.EndTurn();
            app.Game.Variables.SetValue("found_crates", 3);
            // Two factories must be taken; one is taken before the save.
            var conquer = new Core.Missions.ConquerUnit { Team = 1, UnitsToConquerZeroMeansAll = 2, UnitFilter = new Core.Units.Filter.UnitFilter { TemplateName = "factory" } };
            app.Game.Mission.AddMissionTarget(conquer);
            // Spawned for team 2 and then handed to team 1; the saved game must keep this as a
            // conquest.
            var factory = app.Game.Units.Spawn(app.Game.Units.GetFreeUnitId(), "factory", 2, new Hex(8, 2), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            app.Game.Units.ChangeTeam(factory, 1);

            var first = saves.CreateSavegame("first");
            // Save dates are written to the second.
            System.Threading.Thread.Sleep(1100);
            var second = saves.CreateSavegame("second");
            Assert.NotEqual(first.Filename, second.Filename);
            Assert.Equal(".bwg", Path.GetExtension(second.Filename));
            var listed = saves.GetSavegames();
            // The list is expected newest first, so second comes before first.
            Assert.True(Array.IndexOf(listed.Select(d => d.Name).ToArray(), "second") < Array.IndexOf(listed.Select(d => d.Name).ToArray(), "first"));
            // Each save records its players, two on this map.
            Assert.Equal(2, listed.First(d => d.Name == "second").Players.Length);

            saves.CreateQuicksave();
            Assert.Equal("Quicksave", saves.LoadQuicksave().Name);
            saves.CreateAutoSave();
            Assert.Contains(saves.GetSavegames(), d => d.Name.StartsWith("Autosave "));

            int team = app.Game.Processor.CurrentPlayer.Team;
            // Leaving and loading both run over frames, so each is awaited on the handler's
            // Loading flag.
            Handler.LeaveGame();
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            var save = saves.GetSavegames().First(d => d.Name == "second");
            Handler.LoadGame(save.GameState, save.CampaignId, save.CampaignNodeId, save.MapGuid);
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);

            // The reload restores the unit's position, the current team, the variable and the
            // target's conquered list with the factory.
            Assert.Equal(new Hex(4, 3), app.Game.Units.GetUnit(1).Placement.Position);
            Assert.Equal(team, app.Game.Processor.CurrentPlayer.Team);
            Assert.Equal(3, app.Game.Variables.GetValue<int>("found_crates"));
            Assert.Equal(new[] { factory.Id }, app.Game.Mission.MissionTargets.OfType<Core.Missions.ConquerUnit>().Single().Conquered);
        }

        [Fact]
        public void ReplayPlaysTheRecordedOrdersBackToTheSameState()
        {
            var app = RunningGame.App;
            RunningGame.StartMap("Hot Seat");
            var replays = app.ReplayManager;
            // Orders given between StartRecording and StopRecording are recorded: unit 2 to (4,6),
            // one end turn, unit 4 to (11,6).
            replays.StartRecording();
            RunningGame.Move(app.Game.Units.GetUnit(2), new Hex(4, 6));
            RunningGame.EndTurn();
            RunningGame.Move(app.Game.Units.GetUnit(4), new Hex(11, 6));
            replays.StopRecording();
            replays.Save("recorded");
            // The file is stored as recorded.bwr in the Replays folder under the user data path.
            Assert.True(File.Exists(Path.Combine(app.Config.UserDataPath, "Replays", "recorded.bwr")));

            // A fresh start puts unit 2 back at (3,5), so reaching (4,6) later can come only from
            // the replay.
            RunningGame.StartMap("Hot Seat");
            Assert.Equal(new Hex(3, 5), app.Game.Units.GetUnit(2).Placement.Position);
            replays.Load("recorded");
            // The replay start is awaited on the handler's Loading flag before the recorded orders
            // are allowed to drain.
            replays.StartReplay();
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.True(RunningGame.RunUntil(() => app.Game.OrderDispatcher.IsEmpty, 3000));
            Assert.Equal(new Hex(4, 6), app.Game.Units.GetUnit(2).Placement.Position);
            Assert.Equal(new Hex(11, 6), app.Game.Units.GetUnit(4).Placement.Position);
            // Because the end turn was replayed too, it is team 2's turn afterwards.
            Assert.Equal(2, app.Game.Processor.CurrentPlayer.Team);
            replays.AbortReplay();
            Assert.True(app.Game.OrderDispatcher.IsEmpty);
        }

        [Fact]
        public void FileRepositoryCachesWithinItsBudget()
        {
            string dir = Path.Combine(Path.GetTempPath(), "repo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "a"), b = Path.Combine(dir, "b"), big = Path.Combine(dir, "big");
            File.WriteAllBytes(a, new byte[600]);
            File.WriteAllBytes(b, new byte[600]);
            File.WriteAllBytes(big, new byte[2000]);
            int builds = 0, full = 0;
            var repository = new FileRepository<int>(bytes => { builds++; return bytes.Length; });
            // Both limits are 1000 bytes: a file larger than FileSizeThreshold is never cached,
            // and the cache as a whole stays within CacheSizeThreshold.
            repository.FileSizeThreshold = 1000;
            repository.CacheSizeThreshold = 1000;
            repository.Full += (s, e) => full++;

            Assert.Equal(600, repository.GetObject(a));
            // The second read of a comes from the cache, so the factory has run only once.
            Assert.Equal(600, repository.GetObject(a));
            Assert.Equal(1, builds);
            // Adding b's 600 bytes would bring the cache to 1200, above 1000, so Full is raised
            // once.
            repository.GetObject(b);
            Assert.Equal(1, full);
            repository.GetObject(a);
            // a must be built again, so it was dropped to make room: builds are a, b and a again,
            // 3.
            Assert.Equal(3, builds);
            repository.GetObject(big);
            repository.GetObject(big);
            // big, at 2000 bytes, is over the file limit, so both reads build it: 5 builds.
            Assert.Equal(5, builds);

            int result = 0;
            repository.GetObjectAsynchronous(a, v => result = v);
            Assert.True(SpinWaitFor(() => result == 600));

            // A smaller budget set while a load runs on the pool waits for that load.
            var loading = new System.Threading.ManualResetEventSlim();
            var release = new System.Threading.ManualResetEventSlim();
            // A custom loader for b blocks on release, so the pool load stays in progress while
            // the budget is changed.
            repository.AddLoader(p => p == b, p => { loading.Set(); release.Wait(); return new byte[600]; });
            repository.FileSizeThreshold = 700;
            repository.GetObjectAsynchronous(b, v => result = v);
            Assert.True(loading.Wait(5000));
            var shrink = System.Threading.Tasks.Task.Run(() => repository.CacheSizeThreshold = 800);
            // Setting the smaller budget on another task waits while the load is running, and
            // returns only after the load is released.
            Assert.False(shrink.Wait(200));
            release.Set();
            Assert.True(shrink.Wait(5000));
        }

        [Fact]
        public void AttributesConvertEnumsByNameOrNumberAndFallBackToDefaults()
        {
            var node = ResourceManager.CreateSerializer("<n byName='South' byNumber='1' count='7' ratio='0.5' flag='True' />", "n");
            Assert.Equal(Facing.South, node.GetAttribute<Facing>("byName"));
            // The number 1 maps to East, the second member.
            Assert.Equal(Facing.East, node.GetAttribute<Facing>("byNumber"));
            Assert.Equal(Facing.East, node.GetAttribute("missing", Facing.East));
            Assert.Equal(7, node.GetAttribute("count", 0));
            Assert.Equal(0.5f, node.GetAttribute("ratio", 0f));
            Assert.True(node.GetAttribute("flag", false));
            Assert.Equal("fallback", node.GetAttribute("missing", "fallback"));

            // An enum written through the object overload is stored as its number: South is 2.
            node.SetAttribute("written", (object)Facing.South);
            Assert.Equal("2", node.GetAttribute("written", ""));
            // Non-numeric text read as int throws FormatException instead of returning the default
            // 0.
            Assert.Throws<FormatException>(() => node.GetAttribute<int>("byName", 0));
        }

        /// <summary>
        /// Polls the condition for up to 5000 ms and returns false if it never holds.
        /// </summary>
        private static bool SpinWaitFor(Func<bool> condition)
        {
            return System.Threading.SpinWait.SpinUntil(condition, 5000);
        }
    }
}
