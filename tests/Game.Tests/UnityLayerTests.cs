/*
 * Integration tests for the game's Unity layer. Each test starts a map through RunningGame,
 * advances EngineLoop by whole frames, and then checks what the components have computed, because
 * components only react to game changes while frames run. The reflection helpers read private
 * render lists: Field walks the type hierarchy, and Jobs and Count build on it. Tap spreads a key
 * press over two frames. App and Handler are static views of the one running game that every test
 * shares, so each test brings it to a known map before it asserts.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Unity;
using GalsaNia.BW.Game.Unity.Components;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.Terrain;
using GalsaNia.BW.Game.Unity.Viewmodels;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The Unity layer on the engine stand-in. Nothing is drawn, so each job is checked by what
    /// the game's components compute in the running game: meshes, positions, clocks and files.
    /// </summary>
    public class UnityLayerTests
    {
        /// <summary>
        /// Every test reads the game through this single running application rather than creating
        /// its own.
        /// </summary>
        private static GameApplication App
        {
            get { return RunningGame.App; }
        }

        /// <summary>
        /// The cast to GameStateHandler exposes loading, scene and startup members that the tests
        /// need; it throws if the handler is of any other type.
        /// </summary>
        private static GameStateHandler Handler
        {
            get { return (GameStateHandler)App.StateHandler; }
        }

        /// <summary>
        /// Returns the first loaded object of type T, or null when there is none; callers use the
        /// result without checking it.
        /// </summary>
        private static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// A private field of the component, the render jobs and lists it keeps for drawing.
        /// </summary>
        private static object Field(object target, string name)
        {
            // Type.GetField on a derived type does not return private fields declared in its base
            // classes, so each base type is searched in turn, most derived first.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return field.GetValue(target);
            }
            // A missing field yields null; Jobs and Count then fail on their cast or dereference
            // instead of reporting a clear error.
            return null;
        }

        private static RenderJob[] Jobs(RenderComponent component)
        {
            // ToArray takes a snapshot, so later rebuilds of the registry do not change an array
            // that a test already holds.
            return ((SpatialRegistry<RenderJob>)Field(component, "_renderJobs")).AllEntries.ToArray();
        }

        private static int Count(object target, string list)
        {
            // Works for any private list or dictionary, because both implement the non-generic
            // ICollection.
            return ((ICollection)Field(target, list)).Count;
        }

        private static void Tap(KeyCode key)
        {
            // Press and release fall in separate frames, so components that poll for a key going
            // down or up each see one change.
            Input.Press(key);
            EngineLoop.RunFrames(1);
            Input.Release(key);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void MapMeshesAreBuiltOnLoadAndRebuiltWhereGroundsAndStreetsChange()
        {
            RunningGame.StartMap("Hot Seat");
            // Two frames let the components build their meshes from the freshly loaded map before
            // anything is inspected.
            EngineLoop.RunFrames(2);
            var terrain = Find<TerrainRenderComponent>();
            // The first terrain job is kept so the test can later prove that a rebuild replaced it
            // instead of reusing it.
            var first = Jobs(terrain)[0];
            Assert.All(Jobs(terrain), job => Assert.NotEmpty(job.Mesh.vertices));
            Assert.NotEmpty(Jobs(Find<VisibilityRenderComponent>()));
            Assert.Empty(Jobs(Find<StreetRenderComponent>()));
            Assert.Empty(Jobs(Find<BridgeRenderComponent>()));
            // The seam renderer is fetched by its object name and by component name as a string,
            // then cast to the shared RenderComponent base.
            var seams = (RenderComponent)GameObject.Find("Seams").GetComponent("SeamRenderComponent");
            Assert.Empty(Jobs(seams));
            // The minimap keeps its jobs in its own collection, so it is counted directly rather
            // than through Jobs.
            Assert.NotEmpty((ICollection)Field(Find<MinimapRenderComponent>(), "_minimapRenderJobs"));

            // A forest, a road and a bridge over the western water.
            App.Game.Map.Grounds.SetData(new Hex(4, 4), 3);
            App.Game.Map.Streets[new Hex(0, 3)] = 2;
            App.Game.Map.Streets[new Hex(1, 3)] = 1;
            App.Game.Map.Streets[new Hex(2, 3)] = 1;
            // The edits only reach the renderers once the map broadcasts its changes and frames
            // run; without BroadcastChanges the assertions below would still see the load-time
            // meshes.
            App.Game.Map.BroadcastChanges();
            EngineLoop.RunFrames(2);

            // Default equality on a job is expected to compare references, so the old job being
            // absent shows that the terrain mesh was rebuilt.
            Assert.DoesNotContain(first, Jobs(terrain));
            Assert.NotEmpty(Jobs(Find<StreetRenderComponent>()));
            Assert.NotEmpty(Jobs(Find<BridgeRenderComponent>()));
            Assert.NotEmpty(Jobs(seams));

            // After packing, each texture keeps its own size and gets a region of its own; Find
            // maps a texture back to its entry in the atlas.
            var atlas = new TextureAtlas();
            var small = new Texture2D(4, 4);
            var wide = new Texture2D(8, 2);
            atlas.Add(small);
            atlas.Add(wide);
            atlas.Pack();
            Assert.Equal(new Vector2(8, 2), atlas.GetSize(atlas.Find(wide)));
            Assert.NotEqual(atlas.GetRegion(atlas.Find(small)), atlas.GetRegion(atlas.Find(wide)));

            // The quad that no longer fits under the vertex cap starts a new mesh, and its triangles index that mesh.
            var quads = new ColorHexMeshSource();
            // Integer division gives 65000 / 4 = 16250, and the <= runs the loop 16251 times, so
            // 65004 vertices are pushed and the last quad's four do not fit into the first mesh.
            for (int i = 0; i <= 65000 / 4; i++)
                quads.PushQuad(new Hex(1, 1), Color.white, 1f);
            // The overflowing quad is the first one in mesh 1, so its two triangles use indices 0
            // to 3 local to that mesh.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, quads[1].triangles);
        }

        [Fact]
        public void HighlightSetsBecomeMeshesAndFadeOutWhenRemoved()
        {
            RunningGame.StartMap("Hot Seat");
            var highlights = Find<HighlightRenderComponent>();
            // Selecting unit 1 and hovering (5, 3) makes the map produce highlight sets, for
            // example for the unit's reach and the hovered field.
            App.Game.Units.SelectUnit(App.Game.Units.GetUnit(1));
            App.Input.injectMouseOverHex(new Hex(5, 3));
            EngineLoop.RunFrames(2);
            // Each highlight set of the map has exactly one entry in the component.
            Assert.Equal(App.Game.Map.Highlights.Count(), Count(highlights, "_highlightSets"));
            Assert.True(Count(highlights, "_dynamicJobs") > 0);

            App.Game.Units.SelectUnit(null);
            EngineLoop.RunFrames(1);
            Assert.Equal(0, Count(highlights, "_highlightSets"));
            // Removing the sets leaves their meshes in _dynamicJobs while they fade; after 60 more
            // frames no fading job is left.
            Assert.True(Count(highlights, "_dynamicJobs") > 0);
            EngineLoop.RunFrames(60);
            Assert.Equal(0, Count(highlights, "_dynamicJobs"));
        }

        [Fact]
        public void CameraTakesPresetsTheTacticalToggleAndFocusedFields()
        {
            RunningGame.StartMap("Hot Seat");
            var view = Find<GameViewComponent>();
            var hex = new Hex(5, 4);
            // Converting a hex to a world position and back must return the same hex.
            Assert.Equal(hex, view.GetHexAtWorldPos(view.HexToWorld(hex)));

            var cam = Find<ManualCamMovement>();
            // F3 and F1 are camera presets; 60 frames give the camera time to move, and the F1
            // preset must sit lower than the F3 one.
            Tap(KeyCode.F3);
            EngineLoop.RunFrames(60);
            float far = cam.transform.localPosition.y;
            Tap(KeyCode.F1);
            EngineLoop.RunFrames(60);
            Assert.True(cam.transform.localPosition.y < far);

            var tactical = Find<TacticalRenderComponent>();
            // The toggle only starts a fade; _alpha moves toward 1 over frames, and toggling again
            // brings it back near 0.
            cam.ToggleTacticalView();
            EngineLoop.RunFrames(60);
            Assert.InRange((float)Field(tactical, "_alpha"), 0.99f, 1f);
            Assert.True(Count(tactical, "_tacticalGroundRenderJobs") > 0);
            cam.ToggleTacticalView();
            EngineLoop.RunFrames(60);
            Assert.InRange((float)Field(tactical, "_alpha"), 0f, 0.01f);

            var target = new Hex(12, 5);
            App.Game.Map.FocusField(target);
            EngineLoop.RunFrames(60);
            // FocusField moves the camera root so that it stands over the focused hex.
            Assert.Equal(target, view.GetHexAtWorldPos(cam.rootTransform.position));

            // A point of the minimap leads to the hex under it.
            var minimap = Find<MinimapRenderComponent>();
            // Viewport coordinates start at the bottom left, while the minimap point is given with
            // y counted from the top, hence the 1 - corner.y below.
            var corner = minimap.Camera.WorldToViewportPoint(view.HexToWorld(new Hex(2, 1)));
            Assert.Equal(new Hex(2, 1), view.GetHexAtWorldPos(minimap.GetWorldPosFromMinimapPoint(new Vector2(corner.x, 1 - corner.y))));
        }

        [Fact]
        public void UnitsGetControllersThatFollowTheirMovesInTheirTeamsColour()
        {
            RunningGame.StartMap("Hot Seat");
            var manager = Find<UnitManagerComponent>();
            foreach (var unit in App.Game.Units.GetUnitsOnMap())
                Assert.Same(unit, manager.GetUnitControllerByUnit(unit).GetUnit());
            Assert.Equal(4, manager.HUDParent.childCount);

            var tank = App.Game.Units.GetUnit(1);
            var controller = manager.GetUnitControllerByUnit(tank);
            // Teams are told apart by the "_UnitColor" property of the model's material, and teams
            // 1 and 2 must differ.
            var model = controller.GetComponentsInChildren<Renderer>().First();
            Assert.Equal(manager.GetUnitColor(1), model.material.GetColor("_UnitColor"));
            Assert.NotEqual(manager.GetUnitColor(1), manager.GetUnitColor(2));
            Assert.Equal(0.5f, manager.GetDustColorOfField(new Hex(6, 3)).a);
            // A unit made while only visuals are created has no controller; the units made after it still update.
            manager.createVisualsOnly = true;
            App.Game.Units.Spawn(App.Game.Units.GetFreeUnitId(), "scout", 2, new Hex(12, 1), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            manager.createVisualsOnly = false;
            var trail = controller.GetComponentInChildren<TrailComponent>();
            // The trail's vertex count before the move is the baseline; the as cast and ?? 0 treat
            // a null or absent Mesh as zero points.
            int trailPoints = (Field(Field(trail, "_renderJob"), "Mesh") as Mesh)?.vertexCount ?? 0;

            RunningGame.Move(tank, new Hex(6, 3));
            // RunUntil gives up after 1000 frames and returns false, so a move that never settles
            // fails here instead of hanging.
            Assert.True(RunningGame.RunUntil(() => !manager.HasBusyUnits(), 1000));
            Assert.Equal(manager.GetScenePositionOfField(new Hex(6, 3)), controller.transform.position);
            Assert.True(((Mesh)Field(Field(trail, "_renderJob"), "Mesh")).vertexCount > trailPoints);

            // The tank's launcher fires a shell that flies to the target, and its attack clip asks for its sound.
            var enemy = App.Game.Units.Spawn(App.Game.Units.GetFreeUnitId(), "scout", 2, new Hex(7, 3), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            // The scout has no sound player; its counter fire still plays its attack clip.
            var scoutModel = manager.GetUnitControllerByUnit(enemy);
            // Removing the scout's sound player shows that its attack animation runs even though
            // no sound can play for it.
            Object.DestroyImmediate(scoutModel.GetComponentInChildren<AnimationSoundPlayer>());
            // launched records where the shell was first seen; landed follows its last seen
            // position until the shell object is destroyed.
            Vector3? launched = null, landed = null;
            App.Input.InjectOrder(new Core.Orders.UnitInteractOrder(tank, enemy));
            Assert.True(RunningGame.RunUntil(() =>
            {
                var flying = Object.FindObjectsOfType<Unity.Components.Projectiles.TankProjectile>().FirstOrDefault(p => p.name == "tank_shell(Clone)");
                if (flying != null)
                    landed = flying.transform.position;
                // Before any shell appears landed is null, so launched stays null; on the first
                // frame with a shell both take its position, and afterwards launched no longer
                // changes.
                launched = launched ?? landed;
                // The loop ends only once a shell was seen, it is gone, no orders are queued and
                // no unit is busy, so the counter fire has finished too.
                return launched != null && flying == null && App.Game.OrderDispatcher.IsEmpty && !manager.HasBusyUnits();
            }, 1000));
            Assert.Equal(controller.transform.position, launched.Value);
            // Hitting within one hex edge of the target's field counts as landing on it.
            Assert.True(Vector3.Distance(manager.GetScenePositionOfField(new Hex(7, 3)), landed.Value) < GameComponent.HexEdge);
            Assert.Equal("tank@attack", controller.GetComponentInChildren<AnimationSoundPlayer>().audio.clip.name);
            Assert.True(scoutModel.GetComponentInChildren<Animation>()["scout@attack"].time > 0);

            var health = tank.Modules.FindFirst<HealthModule>();
            // Integer arithmetic: with 30 hitpoints the unit takes 20 damage and keeps 10, enough
            // for the low smoke but not the high smoke.
            health.ApplyDamage(null, health.Hitpoints * 2 / 3);
            EngineLoop.RunFrames(2);
            var smoke = controller.GetComponentsInChildren<ParticleSystem>();
            Assert.Contains(smoke, s => s.name.StartsWith("smoke_low") && s.enableEmission);
            Assert.Contains(smoke, s => s.name.StartsWith("smoke_high") && !s.enableEmission);

            var engine = new AnimationClip { name = "drive" };
            var sounds = new GameObject("engine").AddComponent<AnimationSoundPlayer>();
            sounds.AnimationSounds = new[] { new AnimationSound { Animation = engine, AudioClip = AudioClip.Create("engine", 1) } };
            // The clip passed here is a new object that only shares the name "drive", so the sound
            // is found by the clip name, not by the instance.
            sounds.PlayAnimationSound(new AnimationClip { name = "drive" });
            EngineLoop.RunFrames(1);
            Assert.True(sounds.audio.isPlaying);
            Assert.Equal(sounds.SoundVolume, sounds.audio.volume);
            EngineLoop.RunFrames(40);
            // The source starts at SoundVolume and is quieter after 40 frames, so the sound fades
            // while it plays.
            Assert.True(sounds.audio.volume < sounds.SoundVolume);

            var shell = new GameObject("shell").AddComponent<Unity.Components.Projectiles.BallisticProjectile>();
            shell.Speed = 10;
            shell.TargetPosition = new Vector3(10, 0, 0);
            // With speed 10 over a distance of 10, the shell is still above the ground after 31
            // frames, so it flies in an arc rather than along the ground.
            EngineLoop.RunFrames(31);
            Assert.True(shell.transform.position.y > 0);
            // Done is set once the shell reaches its target; 100 frames bound the wait.
            EngineLoop.RunUntil(() => shell.Done, 100);
            Assert.True(shell.Done);
        }

        [Fact]
        public void MapObjectsAndWrecksAreShown()
        {
            RunningGame.StartMap("Hot Seat");
            var objects = Find<MapObjectManagerComponent>();
            // A fresh map has no map objects under the manager.
            Assert.Equal(0, objects.transform.childCount);
            var scout = App.Game.Units.Spawn(App.Game.Units.GetFreeUnitId(), "scout", 2, new Hex(4, 3), SegmentDirection.North);
            EngineLoop.RunFrames(1);
            var health = scout.Modules.FindFirst<HealthModule>();
            // One hitpoint is left, so the tank's attack destroys the scout and leaves a wreck on
            // its field.
            health.ApplyDamage(null, health.Hitpoints - 1);
            RunningGame.Play(new Core.Orders.UnitInteractOrder(App.Game.Units.GetUnit(1), scout));
            Assert.False(scout.Placement.IsOnMap);
            Assert.Equal(1, objects.transform.childCount);
            var wreck = objects.transform.GetChild(0);
            Assert.Equal(Find<UnitManagerComponent>().GetScenePositionOfField(new Hex(4, 3)), wreck.position);
            // The wreck's model, its first child, sits exactly on the wreck's position.
            Assert.Equal(wreck.position, wreck.GetChild(0).position);
        }

        [Fact]
        public void SoundTakesItsVolumesFromSettingsAndPlaysVictoryAtTheEnd()
        {
            RunningGame.StartMap("Hot Seat");
            var sound = Find<SoundManagerComponent>();
            // The music source is private, so it is read by reflection.
            var music = (AudioSource)Field(sound, "mMusicSource");
            Assert.True(music.isPlaying);
            Assert.Contains(music.clip, sound.Music);
            Assert.Equal(SoundManagerComponent.GetVolumeByCategory(SoundManagerComponent.AudioCategories.Music), music.volume);
            // A new music volume reaches the running track.
            var track = music.clip;
            // Changing the setting updates the volume of the current source immediately, without
            // changing its clip.
            App.Settings.GetList("Music").Value = "80%";
            Assert.Same(track, music.clip);
            Assert.Equal(SoundManagerComponent.GetVolumeByCategory(SoundManagerComponent.AudioCategories.Music), music.volume);
            // Sets the music volume to 50% before the test goes on.
            App.Settings.GetList("Music").Value = "50%";

            App.Game.Mission.MissionTargets.First(t => t.Name == "win").State = Core.Missions.MissionTarget.MissionState.Success;
            EngineLoop.RunFrames(1);
            // Completing the "win" target switches the music to the victory theme within one
            // frame.
            Assert.Same(sound.ThemeVictory, music.clip);

            // A 16x10 map, water in its west: its one 10x10 block plays the water ambience.
            var rows = Enumerable.Range(0, 10).Select(y => string.Join(" ", Enumerable.Range(0, 16).Select(x => x < 7 ? "5|0" : "1|0")));
            var map = File.ReadAllText(Path.Combine(RunningGame.Root, "Data", "StreamingAssets", "Maps", "hotseat.bwm"));
            // The regex swaps the 16x8 header and its grounds text for the 16x10 rows; every x="3"
            // attribute in the file becomes x="8".
            map = System.Text.RegularExpressions.Regex.Replace(map, "width=\"16\" height=\"8\">\\s*<grounds>[^<]*", "width=\"16\" height=\"10\">\n  <grounds>" + string.Join("\n", rows)).Replace("x=\"3\"", "x=\"8\"");
            // The map text is parsed as a "battleworldsmap" and started with the Hot Seat map's
            // players.
            Handler.StartGame(Core.Resources.ResourceManager.CreateSerializer(map, "battleworldsmap"), Host.Program.FindMap("Hot Seat").GetPlayers(App.I18n), -1, -1, System.Guid.Empty);
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            EngineLoop.RunFrames(2);
            Assert.Equal(10, App.Game.Map.Grounds.Height);
            // Lists the clip names of every ambience source that is playing under the sound
            // manager.
            var playing = Find<SoundManagerComponent>().GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToList();
            Assert.Contains("water", playing);
            Assert.DoesNotContain("land", playing);
        }

        [Fact]
        public void CloudsDriftAndHoveringAUnitReachesTheMouseOver()
        {
            RunningGame.StartMap("Hot Seat");
            var clouds = (Texture2D)Find<CookieClouds>().GetComponent<Projector>().material.GetTexture("_MainTex");
            // The alpha of one pixel is sampled; after 10 frames it must differ, which shows that
            // the cloud texture is rewritten over time.
            float alpha = clouds.GetPixel(3, 3).a;
            EngineLoop.RunFrames(10);
            Assert.NotEqual(alpha, clouds.GetPixel(3, 3).a);

            App.Game.Map.HoverHex(new Hex(3, 5));
            // The test expects unit 2 to stand on (3, 5), so hovering that hex must make its
            // controller the mouse-over component's current unit.
            Assert.Same(Find<UnitManagerComponent>().GetUnitControllerByUnit(App.Game.Units.GetUnit(2)), Field(Find<UnitMouseOverComponent>(), "_selectedUnit"));
        }

        [Fact]
        public void CutsceneEndsOnEscapeAndReportsItselfDone()
        {
            RunningGame.StartMap("Hot Seat");
            // done stays null until the campaign manager reports a finished cutscene, and then
            // holds its name.
            string done = null;
            App.CampaignManager.OnCutsceneCompleted += (s, e) => done = e.CutsceneName;
            Handler.LoadCustomScene("intro");
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.NotNull(Find<CutsceneComponent>());
            var camera = GameObject.Find("Cutscene Camera").transform;
            EngineLoop.RunFrames(200);
            Assert.Null(done);
            // After 200 frames the cutscene is still running and its camera has reached the "Shot"
            // object to within 0.1.
            Assert.InRange(Vector3.Distance(GameObject.Find("Shot").transform.position, camera.position), 0f, 0.1f);

            Tap(KeyCode.Escape);
            Assert.Equal("intro", done);
            // The campaign hub, which the start scene's menu would show, takes the next node.
            Assert.Equal("campaign_hub", Handler.StartupInfo.StartWindowName);
            // Clearing StartupInfo lets loading go on, and the game ends in the "start" state.
            Handler.StartupInfo = null;
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Assert.Equal("start", Handler.CurrentState);
        }

        [Fact]
        public void EveryFifthHumanTurnWritesAnAutosave()
        {
            RunningGame.StartMap("Hot Seat");
            // Save dates are written to the second, so earlier autosaves are a second older.
            System.Threading.Thread.Sleep(1100);
            var now = System.DateTime.Now;
            // Removing the ticks past the last full second turns, for example, 12:00:05.7 into
            // 12:00:05.0, so a save stamped to the second in this second still counts.
            var start = now.AddTicks(-(now.Ticks % System.TimeSpan.TicksPerSecond));
            // Only autosaves dated at or after start count, which leaves out those from earlier
            // tests.
            System.Func<bool> autosaved = () => App.SaveGameManager.GetSavegames().Any(s => s.Name.StartsWith("Autosave") && s.Date >= start);
            // The first turn counts, so the fourth end of a turn begins the fifth.
            for (int i = 0; i < 3; i++)
                RunningGame.EndTurn();
            Assert.False(autosaved());
            RunningGame.EndTurn();
            // The fourth call writes the autosave, while three calls did not.
            Assert.True(autosaved());
        }

        [Fact]
        public void F12SavesAScreenshotBesideTheData()
        {
            RunningGame.StartMap("Hot Seat");
            // Screenshots are expected in the parent folder of the data path.
            var folder = Directory.GetParent(Application.dataPath).FullName;
            Tap(KeyCode.F12);
            var shots = Directory.GetFiles(folder, "screenshot_*.png");
            // The files found are deleted in finally even when an assertion fails, so a later run
            // again finds exactly one.
            try
            {
                Assert.Single(shots);
                Assert.True(new FileInfo(shots[0]).Length > 0);
            }
            finally
            {
                foreach (var shot in shots)
                    File.Delete(shot);
            }
        }

        [Fact]
        public void SettingsHaveTheirDefaultsAndRenderSettingsApplyThem()
        {
            RunningGame.StartMap("Hot Seat");
            // The tactical view hotkey defaults to M and shadows default to Soft.
            Assert.Equal(KeyCode.M, App.Settings.GetEnum<KeyCode>(HotKeyMap.TOGGLE_TACTICAL_VIEW).Value);
            Assert.Equal(LightShadows.Soft, App.Settings.GetEnum<LightShadows>("Shadow Quality").Value);

            var sun = GameObject.Find("Sun").light;
            App.Settings.GetEnum<LightShadows>("Shadow Quality").Value = LightShadows.Hard;
            // Setting the value applies it to the sun's light immediately, without running a
            // frame.
            Assert.Equal(LightShadows.Hard, sun.shadows);
            App.Settings.GetBool("VSync").Value = true;
            Assert.Equal(1, QualitySettings.vSyncCount);
            // Without a saved resolution, fullscreen keeps the screen's size.
            App.Settings.GetBool("Fullscreen").Value = true;
            Assert.Equal(1280, Screen.width);
        }

        private class TestWindow : PopupViewModel
        {
            /// <summary>
            /// Counts the clicks routed to the "ok" element and the closes, so the test can check
            /// each route.
            /// </summary>
            public int OkClicks;
            public int Closes;

            public TestWindow() : base("test_window")
            {
                SetClickHandler("ok", () => OkClicks++);
                // onCloseDelegate is run when the window closes, for example on Escape.
                onCloseDelegate = () => Closes++;
            }
        }

        [Fact]
        public void WindowsShowHideRouteClicksAndCloseOnEscape()
        {
            RunningGame.StartMap("Hot Seat");
            // A window manager is built by hand with a single window; the two frames below let it
            // register the window.
            var windows = new GameObject("Windows").AddComponent<WindowManagerComponent>();
            var window = new GameObject("Test Window").AddComponent<TestWindow>();
            var ok = new GameObject("ok").AddComponent<UIElement>();
            ok.transform.parent = window.transform;
            ok.viewModel = window;
            // The element named "ok" is wired to the window; its name selects the click handler
            // that the window registered.
            windows.Windows = new ViewModel[] { window };
            EngineLoop.RunFrames(2);

            windows.ShowWindow("test_window", "mode=skirmish", false);
            Assert.True(window.IsVisible);
            // The parameter string "mode=skirmish" is split into pairs, so [0, 1] is the value of
            // the first pair.
            Assert.Equal("skirmish", window.Parameters[0, 1]);
            ok.SendMessage("OnClick");
            Assert.Equal(1, window.OkClicks);
            // Escape closes the visible window through its close delegate.
            Tap(KeyCode.Escape);
            Assert.Equal(1, window.Closes);

            PopupViewModel.DialogResult result = 0;
            windows.ShowDialog("test_window", (popup, r) => result = r);
            // HideDialog passes its result to the callback given to ShowDialog.
            windows.HideDialog(PopupViewModel.DialogResult.YES);
            Assert.Equal(PopupViewModel.DialogResult.YES, result);
            windows.HideCurrentWindow();
            Assert.False(window.IsVisible);
            // Hiding the window also deactivates its child elements.
            Assert.False(ok.gameObject.activeSelf);
        }

        [Fact]
        public void LoadingShowsATranslatedTipAndStatsTheFrameRate()
        {
            // Labels are cleared so that only the labels drawn in the following frames are
            // checked.
            GUI.Labels.Clear();
            Handler.LoadCustomScene("credits");
            EngineLoop.RunFrames(2);
            // The tip must be translated text: a label that still contains the key
            // "tutorial_entry" fails.
            Assert.Contains(GUI.Labels, label => label.StartsWith("Tip: ") && !label.Contains("tutorial_entry"));
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            Handler.LeaveCustomScene();
            EngineLoop.RunUntil(() => !Handler.Loading, 1000);
            EngineLoop.RunFrames(1);
            Assert.True(GameObject.Find("Music").audio.isPlaying);

            // The setting is turned on before the map starts and turned off after two frames,
            // which have already drawn the FPS label that is checked below.
            App.Settings.GetBool("Display FPS").Value = true;
            RunningGame.StartMap("Hot Seat");
            GUI.Labels.Clear();
            EngineLoop.RunFrames(2);
            App.Settings.GetBool("Display FPS").Value = false;
            Assert.Contains(GUI.Labels, label => label.StartsWith("FPS: "));
        }

        [Fact]
        public void CurvesSplinesAndHexGridPositions()
        {
            Vector3 a = Vector3.zero, b = new Vector3(2, 0, 0), c = new Vector3(2, 0, 2), d = new Vector3(0, 0, 2);
            // With a start, an end of c and a control of b as the third argument, t = 0.5 gives
            // 0.25a + 0.5b + 0.25c = (1.5, 0, 0.5).
            Assert.Equal(new Vector3(1.5f, 0, 0.5f), QuadBez.Interp(a, c, b, 0.5f));
            Assert.Equal(c, CubicBez.Interp(a, c, b, d, 1f));
            var points = new[] { a, a, b, c, d, d };
            // With six points and the end points doubled, 1/3 is expected to land exactly on b.
            Assert.Equal(b, CRSpline.Interp(points, 1f / 3f));
            Assert.Equal(b, Spline.Interp(new[] { a, b }, 1f));
            // Sine easing still maps the middle to the middle, so t = 0.5 gives x = 1.
            Assert.Equal(new Vector3(1, 0, 0), Spline.Interp(new[] { a, b }, 0.5f, EasingType.Sine));
            int lower;
            // Three points make two spans; 0.75 * 2 = 1.5, so the lower point of the span is index
            // 1.
            Unity.MathUtils.Curve.Interp(new[] { a, b, c }, 0.75f, out lower);
            Assert.Equal(1, lower);

            // One column to the east moves 1.5 in x and HALF_SQRT_3 toward negative z.
            Assert.Equal(new Vector3(1.5f, 0, -HexGrid.HALF_SQRT_3), HexGrid.HexToWorldPos(1, 0));
            Assert.Equal(new Hex(3, 4), HexGrid.WorldToHex(HexGrid.HexToWorldPos(3, 4)));
            // A corner's world position is the centre of its hex plus the fixed offset for that
            // corner direction.
            Assert.Equal(HexGrid.HexToWorldPos(2, 2) + HexGrid.CORNERS[(int)CornerDirection.East], HexGrid.CornerToWorldPos(2, 2, CornerDirection.East));
        }
    }
}
