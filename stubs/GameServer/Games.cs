// The stand-in's game service: online games between its users, their turns and orders as the
// clients log them, each player's current savegame, and the game's end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class StandInServer
    {
        private class Seat
        {
            public int PlayerId, UserId, Team;
            public string Color, State = "playing", Savegame, Message = "";
            public bool ReceiveMails;
        }

        private class Turn
        {
            public int Id;
            public bool Closed;
            public readonly List<(int id, string data)> Orders = new List<(int, string)>();
        }

        private class OnlineGame
        {
            public int Id, OwnerId, MaxResponseTime;
            public string Name, MapGuid, MapData, State = "open";
            public readonly List<Seat> Seats = new List<Seat>();
            public readonly List<Turn> Turns = new List<Turn>();
        }

        private readonly List<OnlineGame> _games = new List<OnlineGame>();
        private readonly Dictionary<int, OnlineGame> _entered = new Dictionary<int, OnlineGame>();

        private OnlineGame GameById(int id)
        {
            return _games.FirstOrDefault(g => g.Id == id) ?? throw new RpcError(404, "no game " + id);
        }

        /// <summary>
        /// The game the session's user entered last; turns, orders and savegames go to it.
        /// </summary>
        private OnlineGame Entered(User session)
        {
            OnlineGame game;
            return _entered.TryGetValue(SignedIn(session).Id, out game) ? game : throw new RpcError(409, "no game entered");
        }

        private Turn TurnOf(OnlineGame game, int turnId)
        {
            var turn = game.Turns.FirstOrDefault(t => t.Id == turnId);
            if (turn == null)
                game.Turns.Add(turn = new Turn { Id = turnId });
            return turn;
        }

        private JsonNode CallGames(string method, JsonArray p, User session)
        {
            switch (method)
            {
                case "createGame":
                case "createOpenGame":
                    var game = new OnlineGame
                    {
                        Id = _nextId++, OwnerId = SignedIn(session).Id, Name = (string)p[0]["name"], MapGuid = (string)p[0]["mapGuid"],
                        MapData = (string)p[0]["mapData"], MaxResponseTime = (int?)p[0]["maxResponseTime"] ?? 0
                    };
                    foreach (var player in (JsonArray)p[0]["players"])
                    {
                        int userId = (int?)player["userId"] ?? 0;
                        // An open game keeps every seat but the creator's free until joinGame.
                        if (method == "createOpenGame" && userId != session.Id)
                            userId = 0;
                        else if (userId == 0)
                            userId = _users.FirstOrDefault(u => u.Name == (string)player["name"])?.Id ?? 0;
                        game.Seats.Add(new Seat { PlayerId = _nextId++, UserId = userId, Team = (int)player["team"], Color = (string)player["color"] ?? "#FFFFFF" });
                    }
                    if (game.Seats.All(s => s.UserId > 0))
                        game.State = "running";
                    _games.Add(game);
                    return new JsonObject { ["id"] = game.Id };
                case "joinGame":
                    var joined = GameById((int)p[0]["gameId"]);
                    var seat = joined.Seats.FirstOrDefault(s => s.Team == (int)p[0]["team"] && s.UserId == 0)
                        ?? throw new RpcError(409, "team " + p[0]["team"] + " is taken");
                    seat.UserId = SignedIn(session).Id;
                    if (joined.Seats.All(s => s.UserId > 0))
                        joined.State = "running";
                    return new JsonObject { ["gameId"] = joined.Id };
                case "getGames":
                    int me = SignedIn(session).Id;
                    return new JsonObject
                    {
                        ["myGames"] = new JsonArray(_games.Where(g => g.Seats.Any(s => s.UserId == me)).Select(g => (JsonNode)Descriptor(g)).ToArray()),
                        ["openGames"] = new JsonArray(_games.Where(g => g.State == "open" && g.Seats.All(s => s.UserId != me)).Select(g => (JsonNode)Descriptor(g)).ToArray())
                    };
                case "enterGame":
                    var entered = GameById((int)p[0]["gameId"]);
                    if (entered.Seats.All(s => s.UserId != SignedIn(session).Id))
                        throw new RpcError(403, "not a player of game " + entered.Id);
                    _entered[session.Id] = entered;
                    return new JsonObject { ["game"] = Descriptor(entered), ["mapData"] = entered.MapData, ["players"] = Players(entered, session.Id) };
                case "leaveGame":
                    _entered.Remove(SignedIn(session).Id);
                    return new JsonObject { ["result"] = true };
                case "getPlayers":
                    return new JsonObject { ["players"] = Players(GameById((int)p[0]["gameId"]), SignedIn(session).Id) };
                case "setIngameMessage":
                    var own = GameById((int)p[0]["gameId"]).Seats.First(s => s.UserId == SignedIn(session).Id);
                    own.ReceiveMails = (bool)p[0]["receiveMails"];
                    own.Message = (string)p[0]["message"];
                    return new JsonObject { ["result"] = true };
                case "logOrders":
                    var logged = TurnOf(Entered(session), (int)p[0]["turnId"]);
                    foreach (var order in (JsonArray)p[0]["orders"])
                        if (logged.Orders.All(o => o.id != (int)order["orderId"]))
                            logged.Orders.Add(((int)order["orderId"], (string)order["orderData"]));
                    logged.Closed |= (bool)p[0]["closeTurn"];
                    return new JsonObject { ["success"] = true };
                case "endTurn":
                    TurnOf(Entered(session), (int)p[0]["turnId"]).Closed = true;
                    return new JsonObject { ["success"] = true };
                case "getTurns":
                    var polled = Entered(session);
                    return new JsonObject
                    {
                        ["pollCooldown"] = 3,
                        ["turns"] = new JsonArray(polled.Turns.Where(t => t.Closed && t.Id > (int)p[0]["lastKnownTurn"]).OrderBy(t => t.Id).Select(t => (JsonNode)new JsonObject
                        {
                            ["turnId"] = t.Id, ["gameId"] = polled.Id, ["minOrderId"] = t.Orders.Select(o => o.id).DefaultIfEmpty().Min(), ["maxOrderId"] = t.Orders.Select(o => o.id).DefaultIfEmpty().Max(),
                            ["turnData"] = "<orders>" + string.Concat(t.Orders.OrderBy(o => o.id).Select(o => o.data)) + "</orders>"
                        }).ToArray())
                    };
                case "getOrders":
                    var open = Entered(session).Turns.FirstOrDefault(t => t.Id == (int)p[0]["turnId"]);
                    return new JsonObject { ["orders"] = new JsonArray((open == null ? Enumerable.Empty<(int id, string data)>() : open.Orders)
                        .Select(o => (JsonNode)new JsonObject { ["orderId"] = o.id, ["orderData"] = o.data }).ToArray()) };
                case "updateCurrentSavegame":
                    Entered(session).Seats.First(s => s.UserId == session.Id).Savegame = (string)p[0]["data"];
                    return new JsonObject { ["success"] = true };
                case "endGame":
                    var ended = GameById((int)p[0]["gameId"]);
                    ended.State = "ended";
                    foreach (var each in ended.Seats)
                        each.State = each.PlayerId == (int)p[0]["winnerId"] ? "won" : "lost";
                    return new JsonObject { ["success"] = true };
                case "abortGame":
                    var aborted = GameById((int)p[0]["gameId"]);
                    var quitter = aborted.Seats.FirstOrDefault(s => s.UserId == SignedIn(session).Id) ?? throw new RpcError(403, "not a player");
                    aborted.State = "ended";
                    foreach (var each in aborted.Seats)
                        each.State = each == quitter ? "aborted" : "won";
                    return new JsonObject { ["success"] = true };
                default:
                    throw new RpcError(-32601, "no method " + method);
            }
        }

        private JsonArray Players(OnlineGame game, int viewer)
        {
            return new JsonArray(game.Seats.Select(s =>
            {
                var player = new JsonObject
                {
                    ["playerId"] = s.PlayerId, ["userId"] = s.UserId, ["gameId"] = game.Id, ["team"] = s.Team, ["color"] = s.Color,
                    ["state"] = s.State, ["name"] = s.UserId > 0 ? UserById(s.UserId).Name : "", ["receive_mails"] = s.ReceiveMails, ["last_message"] = s.Message
                };
                // Only the viewer's own savegame is handed back.
                if (s.Savegame != null && s.UserId == viewer)
                    player["savegame"] = new JsonObject { ["savegameId"] = s.PlayerId, ["data"] = s.Savegame };
                return (JsonNode)player;
            }).ToArray());
        }

        private JsonObject Descriptor(OnlineGame game)
        {
            var closed = game.Turns.Where(t => t.Closed).ToList();
            return new JsonObject
            {
                ["gameId"] = game.Id, ["mapGuid"] = game.MapGuid, ["name"] = game.Name, ["ownerId"] = game.OwnerId,
                ["currentTurn"] = closed.Count + 1, ["currentRound"] = closed.Count / game.Seats.Count + 1,
                ["nextplayerId"] = game.Seats[closed.Count % game.Seats.Count].PlayerId, ["state"] = game.State, ["maxResponseTime"] = game.MaxResponseTime,
                ["players"] = Players(game, 0)
            };
        }
    }
}
