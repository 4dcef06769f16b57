// The scenes the game loads, built as the engine would build them from the scene files: the
// objects each holds, with blank placeholder assets for the art the game has none of.
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Unity.Components;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using UnityEngine;

namespace GalsaNia.BW.Game.Host
{
    /// <summary>
    /// Register binds three scene names to builder methods. AddByName and Add&lt;T&gt; put each
    /// component on a new child object of a given parent, so every subsystem sits on an object
    /// named after it.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // The start scene holds only a Menu object with a Music child. Its
            // BackgroundMusicComponent, added by type name, gets a blank clip in its MusicClip
            // field.
            EngineLoop.RegisterScene("start", () => AddByName("BackgroundMusicComponent", "Music", new GameObject("Menu"), "MusicClip", AudioClip.Create("menu", 120)));
            EngineLoop.RegisterScene("ingame", BuildIngame);
            EngineLoop.RegisterScene("intro", BuildCutscene);
        }

        /// <summary>
        /// The demo campaign's cutscene: a CutsceneComponent whose film is a blank ten-second clip, and
        /// a camera that moves to its shot.
        /// </summary>
        public static void BuildCutscene()
        {
            // The film is an object carrying an AudioSource, reached through the audio shortcut
            // property. The CutsceneComponent's go field receives that object, not the clip.
            var film = new GameObject("Film", typeof(AudioSource));
            film.audio.clip = AudioClip.Create("intro", 10);
            var cutscene = new GameObject("Cutscene").AddComponent<CutsceneComponent>();
            cutscene.go = film;
            var shot = new GameObject("Shot");
            shot.transform.position = new Vector3(0, 10, -10);
            // The shot is only a transform to aim at: CutSceneCamera gets it as Target with Speed
            // 4. The Camera goes on the object of the component AddByName returned, so the moving
            // component and the camera share one object.
            AddByName("CutSceneCamera", "Cutscene Camera", new GameObject("Cameras"), "Target", shot.transform, "Speed", 4f).gameObject.AddComponent<Camera>();
        }

        /// <summary>
        /// The running game's scene: a camera tagged MainCamera and the game components.
        /// </summary>
        public static void BuildIngame()
        {
            // RegisterAssets reads GameApplication.Instance.Manifest, so this scene can only be
            // built once the game has initialized; later builds skip the assets already
            // registered.
            RegisterAssets();
            // The one water object is shared: the camera's waterNode points at it, and later it
            // becomes a child of the terrain and the terrain's waterLayer.
            var water = new GameObject("Water", typeof(MeshRenderer));
            water.GetComponent<Renderer>().sharedMaterial = Placeholders.Material("Water");
            water.AddComponent<Water>();

            var cameraRoot = new GameObject("Camera Root");
            cameraRoot.transform.position = new Vector3(10, 0, 5);
            // The camera hangs under a root at (10, 0, 5), which ManualCamMovement gets as
            // rootTransform. The MainCamera tag is what Unity's Camera.main looks up, and the
            // screenshot and render settings components get this same Camera.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.parent = cameraRoot.transform;
            var cam = camera.AddComponent<ManualCamMovement>();
            cam.rootTransform = cameraRoot.transform;
            // Each curve is linear from input 0 to 1. At 0.5 the rotation curve gives 30 + 0.5 ×
            // 50 = 55, the distance curve gives 8 + 0.5 × 32 = 24 and the minimap alpha is 0.5.
            cam.rotationCurve = AnimationCurve.Linear(0, 30, 1, 80);
            cam.distCurve = AnimationCurve.Linear(0, 8, 1, 40);
            cam.minimapAlpha = AnimationCurve.Linear(0, 0, 1, 1);
            cam.waterNode = water;

            var game = new GameObject("Game");
            game.AddComponent<GameViewComponent>();
            var terrain = Add<TerrainRenderComponent>("Terrain", game);
            terrain.RegionSize = 16;
            terrain.waterLayer = water.transform;
            water.transform.parent = terrain.transform;

            Add<BridgeRenderComponent>("Bridges", game);

            var units = Add<UnitManagerComponent>("Units", game);
            units.HUDTexture = Placeholders.Texture("HUD");
            // The HUD prefab is a placeholder that outlives scene loads and carries an
            // AbstractIngameUnitUI. HUDParent and CorpseNode are new root objects, and HUDParent's
            // object later becomes the screenshot component's unitHUD.
            units.UnitHUDPrefab = Placeholders.Prefab("UnitHUD");
            units.UnitHUDPrefab.AddComponent<AbstractIngameUnitUI>();
            units.HUDParent = new GameObject("HUD").transform;
            units.CorpseNode = new GameObject("Corpses").transform;
            units.UnitColors = new[] { Color.grey, Color.red, Color.blue, Color.green, Color.yellow };
            units.TrailMaterial = Placeholders.Material("Trail");

            var mapObjects = Add<MapObjectManagerComponent>("MapObjects", game);
            mapObjects.DummyPrefab = Placeholders.Prefab("MapObject");

            var highlights = Add<HighlightRenderComponent>("Highlights", game);
            highlights.OverlayMaterial = Placeholders.Material("Overlay");
            highlights.OutlineMaterial = Placeholders.Material("Outline");
            // Every HighlightType except DEPLOYMENT_ZONE gets fill properties with the same speed,
            // delay and smoothness, so an enum of n values yields n − 1 entries. Only ACCESSABLE
            // also gets an outline.
            foreach (HighlightType type in System.Enum.GetValues(typeof(HighlightType)))
                if (type != HighlightType.DEPLOYMENT_ZONE)
                    highlights.HighlightProps.Add(new HighlightRenderComponent.HighlightProperties { Type = type, Speed = 10, MaxDelay = 1, Smoothness = 0.2f });
            highlights.OutlineProps.Add(new HighlightRenderComponent.OutlineProperties { Type = HighlightType.ACCESSABLE, Smoothness = 0.2f, Color = Color.white });

            Add<StreetRenderComponent>("Streets", game).Materials = new[] { Placeholders.Material("Street") };
            // Added by type name with no field pairs, so no field of the component is set here.
            AddByName("SeamRenderComponent", "Seams", game);
            var visibility = Add<VisibilityRenderComponent>("Visibility", game);
            visibility.InvisibleMaterial = Placeholders.Material("Invisible");
            visibility.UndiscoveredMaterial = Placeholders.Material("Undiscovered");
            var tactical = Add<TacticalRenderComponent>("Tactical", game);
            tactical.UndiscoveredTile = Placeholders.Texture("UndiscoveredTile");
            tactical.IconMaterial = Placeholders.Material("TacticalIcon");
            tactical.StreetMaterial = Placeholders.Material("TacticalStreet");
            var minimap = Add<MinimapRenderComponent>("Minimap", game);
            minimap.Material = Placeholders.Material("Minimap");
            minimap.TerrainTexMaterial = Placeholders.Material("MinimapTerrain");
            // Euler(90, 0, 0) turns the camera's forward axis from +Z to −Y, so the minimap camera
            // looks straight down.
            minimap.Camera = new GameObject("Minimap Camera", typeof(Camera)).GetComponent<Camera>();
            minimap.Camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            Add<ActivityFocusComponent>("Focus", game);
            AddByName("DropSquadComponent", "Drops", game, "DropShipPrefab", Placeholders.Model("dropship"));
            var sound = Add<SoundManagerComponent>("Sound", game);
            sound.IsIngame = true;
            sound.ThemeVictory = AudioClip.Create("victory", 30);
            sound.ThemeDefeat = AudioClip.Create("defeat", 30);
            sound.Music = new System.Collections.Generic.List<AudioClip> { AudioClip.Create("theme1", 60), AudioClip.Create("theme2", 60) };
            sound.AmbientSourceTemplate = Placeholders.Prefab("Ambience");
            sound.AmbientSourceTemplate.AddComponent<AudioSource>();
            // The names "land" and "water" match the ground Type values that RegisterAssets copies
            // into each VisualGround's Soundscape. A ground of any other type has no ambience
            // entry of its name.
            foreach (var soundscape in new[] { "land", "water" })
                sound.Ambience.Add(new SoundManagerComponent.AmbientSoundscape { Name = soundscape, Clips = new System.Collections.Generic.List<AudioClip> { AudioClip.Create(soundscape, 60) } });
            var listener = new GameObject("Listener", typeof(AudioListener));
            listener.transform.parent = sound.transform;
            Add<AutoSaveComponent>("AutoSave", game);
            var screenshots = Add<ScreenshotComponent>("Screenshots", game);
            screenshots.camera = camera.GetComponent<Camera>();
            screenshots.unitHUD = units.HUDParent.gameObject;
            screenshots.ingameHUD = new GameObject("Ingame HUD");
            AddByName("RenderSettingsComponent", "RenderSettings", game, "mainLight", new GameObject("Sun", typeof(Light)), "mainCamera", camera.GetComponent<Camera>());
            AddByName("StatsComponent", "Stats", game);
            var clouds = Add<Projector>("Clouds", game);
            clouds.material = Placeholders.Material("Clouds");
            clouds.gameObject.AddComponent<CookieClouds>();
            Add<UnitMouseOverComponent>("MouseOver", game);
        }

        /// <summary>
        /// Holds keys of the form folder/name for assets already registered. Being static, it
        /// persists across builds, so loading the ingame scene again adds no duplicate to
        /// Resources.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> _registered = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// The assets the game's Resources folders would hold: a visual per unit, ground, bridge
        /// street and map object of the loaded manifests, and a forest-edge seam, each a blank
        /// placeholder.
        /// </summary>
        public static void RegisterAssets()
        {
            var manifest = GameApplication.Instance.Manifest;
            foreach (var template in manifest.UnitTemplates.GetEntries())
            {
                // Keyed by VisualTemplate, not by template: two unit templates naming the same
                // visual share one VisualUnit. Add returning false skips the rest.
                if (!_registered.Add("Units/" + template.VisualTemplate))
                    continue;
                var visual = ScriptableObject.CreateInstance<VisualUnit>();
                visual.name = visual.unitname = template.VisualTemplate;
                visual.Prefab = Placeholders.Model(template.VisualTemplate);
                visual.Speed = 4;
                visual.MaxSpeed = 8;
                visual.Animated = true;
                visual.Icon = visual.IconBase = visual.Thumbnail = Placeholders.Texture(template.VisualTemplate);
                Resources.Register("Units", visual);
            }
            foreach (var ground in manifest.GroundDefs.GetEntries())
            {
                // Grounds are keyed by MapID, the value the map's ground layer stores, while the
                // asset itself is named after the ground's Name.
                if (!_registered.Add("Terrain/" + ground.MapID))
                    continue;
                var visual = ScriptableObject.CreateInstance<VisualGround>();
                visual.name = ground.Name;
                visual.MapID = ground.MapID;
                // Water lies below the land, so shores and bridges have an edge to follow.
                visual.FieldHeight = ground.Type == "water" ? -0.5f : 0f;
                visual.Material = Placeholders.Material(ground.Name);
                visual.TransMaterial = Placeholders.Material(ground.Name + "_transition");
                visual.Icon = Placeholders.Texture(ground.Name);
                visual.MinimapColor = Color.grey;
                // The ambience of a ground follows its type.
                visual.Soundscape = ground.Type;
                Resources.Register("Terrain", visual);
            }
            foreach (var street in manifest.StreetDefs.GetEntries())
            {
                // Only streets named "bridge" get a visual. The name test comes first, so other
                // streets never enter _registered; bridges are keyed by StreetId.
                if (street.Name != "bridge" || !_registered.Add("Bridges/" + street.StreetId))
                    continue;
                var visual = ScriptableObject.CreateInstance<VisualBridge>();
                visual.name = street.Name;
                visual.StreetID = street.StreetId;
                visual.Height = 0.5f;
                // One piece per mesh index of BridgeRenderComponent's lookup table.
                visual.Placables = new GameObject[13];
                // The pieces are named bridge0 to bridge12, each a placeholder with its own blank
                // mesh and material.
                for (int i = 0; i < visual.Placables.Length; i++)
                    visual.Placables[i] = Placeholders.WithMesh(Placeholders.Prefab("bridge" + i), "bridge" + i);
                Resources.Register("Bridges", visual);
            }
            // The forest seam has no manifest entry, so the set alone keeps it to a single
            // registration.
            if (_registered.Add("Seams/forest"))
            {
                // Bushes scattered where forest meets grass.
                var seam = ScriptableObject.CreateInstance<ScatterSeamTemplate>();
                seam.name = "forest edge";
                seam.InnerGroundTypes = "3";
                seam.OuterGroundTypes = "1";
                seam.Density = 2;
                seam.SegmentConnectionMask = 15;
                // Both distance limits are 1, and with MinScale equal to MaxScale every scattered
                // bush keeps scale 1.
                seam.MaxTangentPlacement = seam.MaxEdgeDistance = 1;
                var bush = Placeholders.WithMesh(Placeholders.Prefab("bush"), "bush");
                seam.Placables = new[] { new ScatterSeamTemplate.ScatterSeamObjectTemplate { Prefab = bush, MinScale = 1, MaxScale = 1 } };
                Resources.Register("Seams", seam);
            }
            // Map objects are keyed by template key alone, which becomes both the asset's object
            // name and its Name field.
            foreach (var name in manifest.MapObjectTemplates.GetKeys())
            {
                if (!_registered.Add("MapObjects/" + name))
                    continue;
                var visual = ScriptableObject.CreateInstance<MapObjectTemplate>();
                visual.name = visual.Name = name;
                visual.GameObject = Placeholders.Prefab(name);
                visual.Icon = visual.HoveringIcon = Placeholders.Texture(name);
                Resources.Register("MapObjects", visual);
            }
        }

        /// <summary>
        /// A component the game keeps internal, added by its class name with its inspector fields
        /// set by name, as the engine does from a scene.
        /// </summary>
        private static Component AddByName(string type, string name, GameObject parent, params object[] fields)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            var component = go.AddComponent(type);
            // Fields come in pairs, a public field name and then its value. With i stepping by 2,
            // the arguments ("Target", t, "Speed", 4f) set two fields. An odd count throws
            // IndexOutOfRangeException on the missing value. A name with no public instance field
            // makes GetField return null, so SetValue throws NullReferenceException.
            for (int i = 0; i < fields.Length; i += 2)
                component.GetType().GetField((string)fields[i]).SetValue(component, fields[i + 1]);
            // Returning the component lets callers reach its object, as BuildCutscene does to add
            // a Camera.
            return component;
        }

        /// <summary>
        /// The typed counterpart of AddByName for public component types: it makes a new child
        /// object of parent, named by name, and returns the new T on it for its fields to be set.
        /// </summary>
        private static T Add<T>(string name, GameObject parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }
    }
}
