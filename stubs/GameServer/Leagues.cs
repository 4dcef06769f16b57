// The stand-in's league and achievement services. Statistics and achievements exist only as they
// are added at start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class StandInServer
    {
        private class League
        {
            public int Id;
            public string Name, Image, Password, Owner;
            public readonly List<int> Members = new List<int>();
        }

        private readonly List<League> _leagues = new List<League>();
        private readonly Dictionary<int, string> _stats = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _achievements = new Dictionary<int, string>();
        private readonly Dictionary<(int user, int stat), int> _userStats = new Dictionary<(int, int), int>();
        private readonly HashSet<(int user, int achievement)> _unlocked = new HashSet<(int, int)>();

        public void AddStat(int id, string name)
        {
            lock (_lock)
                _stats[id] = name;
        }

        public void AddAchievement(int id, string name)
        {
            lock (_lock)
                _achievements[id] = name;
        }

        private static User SignedIn(User session)
        {
            return session ?? throw new RpcError(403, "not logged in");
        }

        private JsonNode CallLeaguesAndAchievements(string method, JsonArray p, User session)
        {
            switch (method)
            {
                case "getLeagues":
                    return new JsonObject { ["leagues"] = new JsonArray(_leagues.Select(ToJson).ToArray()) };
                case "getMyLeagues":
                    return new JsonObject { ["myLeagues"] = new JsonArray(_leagues.Where(l => l.Members.Contains(SignedIn(session).Id)).Select(ToJson).ToArray()) };
                case "createLeague":
                    if (_leagues.Any(l => l.Name == (string)p[0]["name"]))
                        return new JsonObject { ["result"] = false };
                    var created = new League { Id = _nextId++, Name = (string)p[0]["name"], Image = (string)p[0]["image"], Password = (string)p[0]["password"], Owner = SignedIn(session).Name };
                    created.Members.Add(session.Id);
                    _leagues.Add(created);
                    return new JsonObject { ["result"] = true, ["league"] = ToJson(created) };
                case "joinLeague":
                    var joined = LeagueById((int)p[0]["league_id"]);
                    bool allowed = string.IsNullOrEmpty(joined.Password) || joined.Password == (string)p[0]["password"];
                    if (allowed && !joined.Members.Contains(SignedIn(session).Id))
                        joined.Members.Add(session.Id);
                    return new JsonObject { ["result"] = allowed, ["league_id"] = joined.Id };
                case "leaveLeague":
                    var left = LeagueById((int)p[0]["league_id"]);
                    return new JsonObject { ["result"] = left.Members.Remove(SignedIn(session).Id), ["league_id"] = left.Id };
                case "getLeagueDetails":
                    var league = LeagueById((int)p[0]["league_id"]);
                    return new JsonObject { ["league"] = ToJson(league), ["member"] = new JsonArray(league.Members.Select(m => (JsonNode)Profile(UserById(m), session)).ToArray()) };
                case "getData":
                    var user = SignedIn(session);
                    return new JsonObject
                    {
                        ["categories"] = new JsonArray(new JsonObject { ["id"] = 1, ["name"] = "general" }),
                        ["statistics"] = new JsonArray(_stats.Select(s => (JsonNode)new JsonObject { ["id"] = s.Key, ["name"] = s.Value, ["cat_id"] = 1 }).ToArray()),
                        ["user_statistics"] = new JsonArray(_stats.Keys.Select(s => (JsonNode)new JsonObject
                        {
                            ["id"] = s, ["stat_id"] = s, ["user_id"] = user.Id, ["value"] = _userStats.GetValueOrDefault((user.Id, s))
                        }).ToArray()),
                        ["achievements"] = new JsonArray(_achievements.Select(a => (JsonNode)ToJson(a.Key)).ToArray()),
                        ["user_achievements"] = new JsonArray(_unlocked.Where(u => u.user == user.Id).Select(u => (JsonNode)new JsonObject
                        {
                            ["id"] = u.achievement, ["achievement_id"] = u.achievement, ["user_id"] = user.Id
                        }).ToArray()),
                        ["user_open_achievements"] = new JsonArray(_achievements.Keys.Where(a => !_unlocked.Contains((user.Id, a))).Select(a => (JsonNode)ToJson(a)).ToArray())
                    };
                case "syncUserStats":
                    var syncing = SignedIn(session);
                    foreach (var stat in (JsonArray)p[0]["userStats"])
                    {
                        var key = (syncing.Id, (int)stat["stat_id"]);
                        _userStats[key] = _userStats.GetValueOrDefault(key) + (int)stat["value"];
                    }
                    return new JsonObject { ["result"] = true };
                case "setAchievement":
                    int achievement = (int)p[0]["achievementId"];
                    if (!_achievements.ContainsKey(achievement))
                        throw new RpcError(404, "no achievement " + achievement);
                    return new JsonObject { ["result"] = _unlocked.Add((SignedIn(session).Id, achievement)), ["result_id"] = achievement };
                default:
                    return CallMaps(method, p, session);
            }
        }

        private League LeagueById(int id)
        {
            return _leagues.FirstOrDefault(l => l.Id == id) ?? throw new RpcError(404, "no league " + id);
        }

        private JsonNode ToJson(League league)
        {
            return new JsonObject
            {
                ["id"] = league.Id, ["name"] = league.Name, ["image"] = league.Image, ["playerCount"] = league.Members.Count, ["owner"] = league.Owner
            };
        }

        private JsonObject ToJson(int achievement)
        {
            return new JsonObject { ["id"] = achievement, ["name"] = _achievements[achievement], ["cat_id"] = 1, ["childStats"] = new JsonArray(), ["child_achievements"] = new JsonArray() };
        }
    }
}
