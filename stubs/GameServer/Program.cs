// Plain stand-in for the game's servers. Usage: GameServer <web port> <chat port> <users file>,
// where each line of the users file is "email;password;name", "stat;id;name",
// "achievement;id;name" or "news;header;text". Stops on Enter.
using System;
using System.IO;
using System.Linq;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: GameServer <web port> <chat port> <users file>");
                return 1;
            }
            var server = new StandInServer(int.Parse(args[0]), int.Parse(args[1]));
            foreach (var line in File.ReadAllLines(args[2]).Where(l => l.Contains(';')))
            {
                var parts = line.Split(';');
                if (parts[0] == "stat")
                    server.AddStat(int.Parse(parts[1]), parts[2]);
                else if (parts[0] == "achievement")
                    server.AddAchievement(int.Parse(parts[1]), parts[2]);
                else if (parts[0] == "news")
                    server.AddGlobalMessage(parts[1], parts[2]);
                else
                    server.AddUser(parts[0], parts[1], parts[2]);
            }
            server.Start();
            Console.WriteLine("web on http://127.0.0.1:" + server.WebPort + "/ (portal /portal, API /api/), chat on 127.0.0.1:" + server.ChatPort);
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
