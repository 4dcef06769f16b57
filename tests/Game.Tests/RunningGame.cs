using System;
using System.IO;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The one running game of the test run, started from Starter through the host example, with
    /// the user's folders in a fresh temporary home.
    /// </summary>
    public static class RunningGame
    {
        private static readonly Lazy<GameApplication> _app = new Lazy<GameApplication>(Start);

        public static GameApplication App
        {
            get { return _app.Value; }
        }

        public static string Root { get; private set; }

        public static string Home { get; private set; }

        private static GameApplication Start()
        {
            Root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Game.slnx")))
                Root = Path.GetDirectoryName(Root);
            Home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Program.Start(Root);
            return GameApplication.Instance;
        }

        /// <summary>
        /// Starts the named map as the menu would and waits until its game runs.
        /// </summary>
        public static void StartMap(string name)
        {
            Assert.NotNull(App);
            Assert.True(Program.StartMap(name), "map " + name + " did not start");
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 5000)
        {
            return EngineLoop.RunUntil(condition, maxFrames);
        }
    }
}
