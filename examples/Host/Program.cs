// The engine's part for a headless run of the game: it does what the engine would do (data paths,
// the scenes, the Starter object, the frames) and, given a map, what the absent menu would do.
using System;
using System.IO;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Unity;
using UnityEngine;

namespace GalsaNia.BW.Game.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string map = args.FirstOrDefault(a => !a.StartsWith("-"));
            int frames = 20000;
            Start(Directory.GetCurrentDirectory());
            if (map == null)
            {
                EngineLoop.RunFrames(10);
                return 0;
            }
            bool ended = false;
            GameApplication.Instance.Game.Mission.MissionEnded += (s, e) => ended = true;
            if (!StartMap(map))
            {
                Console.Error.WriteLine("No map named " + map);
                return 1;
            }
            EngineLoop.RunUntil(() => ended, frames);
            Console.WriteLine(ended ? "Mission ended" : "Mission still running after " + frames + " frames");
            return ended ? 0 : 2;
        }

        /// <summary>
        /// Sets the data paths under root, registers the scenes, creates the Starter and runs the
        /// frames until the game has initialized.
        /// </summary>
        public static void Start(string root)
        {
            // The game keeps its user data in the user's documents and settings folders, which a
            // bare machine may lack.
            string home = Environment.GetEnvironmentVariable("HOME") ?? root;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Directory.SetCurrentDirectory(root);
            Application.dataPath = Path.Combine(root, "Data");
            Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
            Scenes.Register();

            var starterObject = new GameObject("Starter");
            var starter = starterObject.AddComponent<Starter>();
            starter.loadingBackground = Placeholders.Texture("loadingBackground");
            starter.loadingProgressBar = Placeholders.Texture("loadingProgressBar");
            starter.loadingProgressBarBackground = Placeholders.Texture("loadingProgressBarBackground");
            starter.TipBackground = Placeholders.Texture("TipBackground");
            EngineLoop.RunUntil(() => GameApplication.Instance != null && GameApplication.Instance.StateHandler != null, 10);
        }

        /// <summary>
        /// What the menu does to start a map: finds it by name or uid, asks the repository for its
        /// data and hands it to the state handler with the descriptor's players.
        /// </summary>
        public static bool StartMap(string nameOrUid)
        {
            var app = GameApplication.Instance;
            MapDescriptor descriptor = FindMap(nameOrUid);
            if (descriptor == null)
                return false;
            MapData data = null;
            app.MapRepository.GetMapDataByGuid(descriptor.Uid, d => data = d);
            EngineLoop.RunUntil(() => data != null, 100);
            if (data == null)
                return false;
            var handler = (GameStateHandler)app.StateHandler;
            handler.StartGame(data.Data, descriptor.GetPlayers(app.I18n), -1, -1, descriptor.Uid);
            EngineLoop.RunUntil(() => !handler.Loading, 1000);
            return true;
        }

        public static MapDescriptor FindMap(string nameOrUid)
        {
            var app = GameApplication.Instance;
            Guid uid;
            if (Guid.TryParse(nameOrUid, out uid))
                return app.MapRepository.GetMapByGuid(uid);
            MapDescriptor found = null;
            EventHandler<MapRefreshEventArgs> collect = (s, e) =>
                found = found ?? e.Maps.FirstOrDefault(m => m.DisplayName == nameOrUid);
            app.MapRepository.OnMapsRefreshed += collect;
            foreach (MapClassification c in new[] { MapClassification.Official, MapClassification.OfficialChallenge, MapClassification.Campaign })
                app.MapRepository.GetMaps(c);
            app.MapRepository.OnMapsRefreshed -= collect;
            return found;
        }
    }
}
