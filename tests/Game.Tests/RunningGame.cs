using System;
using System.IO;
using System.Linq;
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

        public static GameServer.StandInServer Server { get; private set; }

        private static GameApplication Start()
        {
            Root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Game.slnx")))
                Root = Path.GetDirectoryName(Root);
            Home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", Home);
            // The stand-in for the game's servers, with two players, two statistics, an achievement and a news message, before the game reads the
            // addresses.
            Server = new GameServer.StandInServer();
            Server.AddUser("ann@example.invalid", "secret-a", "ann");
            Server.AddUser("bob@example.invalid", "secret-b", "bob");
            Server.AddStat(1, "units destroyed");
            Server.AddStat(48, "buildings conquered");
            Server.AddAchievement(7, "first blood");
            Server.AddGlobalMessage("Server news", "The league season starts today.");
            Server.Start();
            Environment.SetEnvironmentVariable("BW_PORTAL_URL", "http://127.0.0.1:" + Server.WebPort + "/portal");
            Environment.SetEnvironmentVariable("BW_API_URL", "http://127.0.0.1:" + Server.WebPort + "/api/");
            Environment.SetEnvironmentVariable("BW_CHAT_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("BW_CHAT_PORT", Server.ChatPort.ToString());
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

        /// <summary>
        /// Queues the order as input does and runs frames until it and all it caused are done.
        /// </summary>
        public static void Play(GalsaNia.BW.Game.Core.Orders.Order order)
        {
            App.Input.InjectOrder(order);
            Assert.True(RunUntil(() => App.Game.OrderDispatcher.IsEmpty, 3000), "order " + order + " did not finish");
        }

        /// <summary>
        /// Moves the unit along its path to the field.
        /// </summary>
        public static void Move(GalsaNia.BW.Game.Core.Units.Unit unit, Hex to)
        {
            var path = unit.Modules.FindFirst<GalsaNia.BW.Game.Core.Units.Modules.MovementModule>().FindPath(to).ToList();
            Assert.NotEmpty(path);
            Play(new GalsaNia.BW.Game.Core.Orders.MoveOrder(unit, path));
        }

        /// <summary>
        /// Ends the current player's turn and begins the next one.
        /// </summary>
        public static void EndTurn()
        {
            var processor = App.Game.Processor;
            Play(new GalsaNia.BW.Game.Core.Orders.PlayerOrder(processor, GalsaNia.BW.Game.Core.Orders.PlayerOrder.ActionType.EndTurn));
            Play(new GalsaNia.BW.Game.Core.Orders.PlayerOrder(processor, GalsaNia.BW.Game.Core.Orders.PlayerOrder.ActionType.BeginTurn));
        }
    }
}
