// Plain stand-in for the game's servers: the portal's access tokens and the web API's JSON-RPC
// services over HTTP, and the chat over line-based IRC. State lives in memory; users exist only as
// they are added at start. Answers are computed from the requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace GameServer
{
    public partial class StandInServer
    {
        private class User
        {
            public int Id;
            public string Email, Password, Name, Avatar = "1;1;1", RealName = "", HomeTown = "", Languages = "";
            public string Registered = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private class Message
        {
            public int Id, AuthorId, ReceiverId, LastMessageId;
            public string Text, Timestamp;
            public bool Read, Discarded, Deleted;
        }

        private class WatchEntry
        {
            public int Id, UserId, FriendId;
        }

        /// <summary>
        /// A failed call, answered as a JSON-RPC error.
        /// </summary>
        private class RpcError : Exception
        {
            public readonly int Code;

            public RpcError(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        private readonly HttpListener _web = new HttpListener();
        private readonly List<User> _users = new List<User>();
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private readonly Dictionary<string, User> _sessions = new Dictionary<string, User>();
        private readonly List<Message> _messages = new List<Message>();
        private readonly List<WatchEntry> _watchlist = new List<WatchEntry>();
        private readonly object _lock = new object();
        private int _nextId = 1;

        public int WebPort { get; private set; }

        /// <summary>
        /// Port 0 picks a free port for either service.
        /// </summary>
        public StandInServer(int webPort = 0, int chatPort = 0)
        {
            WebPort = webPort > 0 ? webPort : FreePort();
            _web.Prefixes.Add("http://127.0.0.1:" + WebPort + "/");
            _chat = new TcpListener(IPAddress.Loopback, chatPort);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private readonly List<(int id, string header, string text)> _globalMessages = new List<(int, string, string)>();

        /// <summary>
        /// A message to every player, as the news of the game's makers.
        /// </summary>
        public void AddGlobalMessage(string header, string text)
        {
            lock (_lock)
                _globalMessages.Add((_nextId++, header, text));
        }

        public void AddUser(string email, string password, string name)
        {
            lock (_lock)
                _users.Add(new User { Id = _nextId++, Email = email, Password = password, Name = name });
        }

        public void Start()
        {
            _web.Start();
            _web.BeginGetContext(OnRequest, null);
            StartChat();
        }

        public void Stop()
        {
            _web.Close();
            _chat.Stop();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _web.EndGetContext(result);
                _web.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string answer;
            try
            {
                lock (_lock)
                    answer = context.Request.Url.AbsolutePath.EndsWith("/accesstoken") ? AccessToken(HttpUtility.ParseQueryString(body)) : Rpc(context, body);
            }
            catch (Exception e)
            {
                // A request the stand-in cannot read is answered as an error rather than ending
                // the listener's thread.
                answer = new JsonObject { ["error"] = new JsonObject { ["code"] = -32603, ["message"] = e.Message } }.ToJsonString();
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The portal: a known email and password get a fresh access token.
        /// </summary>
        private string AccessToken(System.Collections.Specialized.NameValueCollection form)
        {
            var user = _users.FirstOrDefault(u => u.Email == form["email"] && u.Password == form["password"]);
            if (user == null)
                return new JsonObject { ["success"] = false, ["error"] = "wrong email or password" }.ToJsonString();
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return new JsonObject { ["success"] = true, ["access_token"] = token }.ToJsonString();
        }

        private string Rpc(HttpListenerContext context, string body)
        {
            var request = JsonNode.Parse(body);
            string method = (string)request["method"];
            var parameters = request["params"] as JsonArray ?? new JsonArray();
            var cookie = context.Request.Cookies["session"];
            User session = null;
            if (cookie != null)
                _sessions.TryGetValue(cookie.Value, out session);
            var signedIn = session;
            var answer = new JsonObject { ["id"] = request["id"]?.ToString() };
            try
            {
                answer["result"] = Call(method, parameters, ref session);
                answer["error"] = null;
            }
            catch (RpcError e)
            {
                answer["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message };
            }
            // A login binds the session to its user, also when the client already had a cookie.
            if (session != signedIn)
            {
                string id = cookie != null ? cookie.Value : Guid.NewGuid().ToString("N");
                _sessions[id] = session;
                if (cookie == null)
                    context.Response.SetCookie(new Cookie("session", id, "/"));
            }
            return answer.ToJsonString();
        }

        private static int Int(JsonArray parameters, int index)
        {
            return int.Parse(parameters[index].ToString());
        }

        private User UserById(int id)
        {
            return _users.FirstOrDefault(u => u.Id == id) ?? throw new RpcError(404, "no user " + id);
        }

        private User UserByName(string name)
        {
            return _users.FirstOrDefault(u => u.Name == name) ?? throw new RpcError(404, "no user " + name);
        }

        private JsonNode Call(string method, JsonArray p, ref User session)
        {
            // The session's user, as the lambdas below may capture it.
            var signedIn = session;
            switch (method)
            {
                case "login":
                    session = _users.FirstOrDefault(u => (u.Email == (string)p[0] || u.Name == (string)p[0]) && u.Password == (string)p[1])
                        ?? throw new RpcError(1, "wrong user name or password");
                    return ToJson(session);
                case "loginByToken":
                    User owner;
                    if (!_tokens.TryGetValue((string)p[1], out owner) || owner.Email != (string)p[0])
                        throw new RpcError(2, "unknown token");
                    session = owner;
                    return ToJson(session);
                case "getProfile":
                    return Profile(UserById(Int(p, 0)), session);
                case "getProfileByName":
                    return Profile(UserByName((string)p[0]), session);
                case "updateProfile":
                    var changed = SignedIn(session);
                    changed.Avatar = (string)p[0]["avatar_id"] ?? changed.Avatar;
                    changed.RealName = (string)p[0]["realname"] ?? changed.RealName;
                    changed.Languages = (string)p[0]["languages"] ?? changed.Languages;
                    changed.HomeTown = (string)p[0]["hometown"] ?? changed.HomeTown;
                    return ToJson(changed);
                case "getWatchlist":
                    return new JsonObject { ["watchlist"] = new JsonArray(_watchlist.Where(w => w.UserId == SignedIn(signedIn).Id).Select(ToJson).ToArray()) };
                case "addUserToWatchlist":
                    var entry = new WatchEntry { Id = _nextId++, UserId = SignedIn(session).Id, FriendId = UserByName((string)p[1]).Id };
                    _watchlist.Add(entry);
                    return new JsonObject { ["result"] = true, ["entry"] = ToJson(entry) };
                case "removeUserFromWatchlist":
                    var friend = UserByName((string)p[1]);
                    var removed = _watchlist.FirstOrDefault(w => w.UserId == SignedIn(signedIn).Id && w.FriendId == friend.Id)
                        ?? throw new RpcError(404, friend.Name + " is not on the watchlist");
                    _watchlist.Remove(removed);
                    return new JsonObject { ["result"] = true, ["entry"] = ToJson(removed) };
                case "getMessages":
                    return new JsonObject { ["messageBundle"] = new JsonArray(_messages.Where(m => m.ReceiverId == SignedIn(signedIn).Id && !m.Deleted)
                        .Select(m => (JsonNode)new JsonObject { ["message"] = ToJson(m), ["info"] = Info(m) }).ToArray()) };
                case "getMessage":
                    var read = OwnMessage(p, session);
                    read.Read = true;
                    var last = _messages.FirstOrDefault(m => m.Id == read.LastMessageId);
                    return new JsonObject { ["message"] = ToJson(read), ["last_message"] = last == null ? null : ToJson(last) };
                case "sendMessage":
                    var sent = new Message
                    {
                        Id = _nextId++, AuthorId = SignedIn(session).Id, ReceiverId = UserByName((string)p[0]["receiverName"]).Id,
                        Text = (string)p[0]["message"], LastMessageId = (int)p[0]["lastMessage"],
                        Timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    _messages.Add(sent);
                    return new JsonObject { ["result"] = true, ["wasResponse"] = sent.LastMessageId > 0, ["lastMessageId"] = sent.Id };
                case "discardMessage":
                    OwnMessage(p, session).Discarded = true;
                    return new JsonObject { ["result"] = true };
                case "deleteMessage":
                    OwnMessage(p, session).Deleted = true;
                    return new JsonObject { ["result"] = true };
                case "getGlobalMessages":
                    return new JsonObject { ["messages"] = new JsonArray(_globalMessages.Select(m => (JsonNode)new JsonObject
                    {
                        ["id"] = m.id, ["header"] = m.header, ["text"] = m.text, ["target_version"] = (string)p[0]["version"]
                    }).ToArray()) };
                default:
                    return CallLeaguesAndAchievements(method, p, session);
            }
        }

        private Message OwnMessage(JsonArray p, User session)
        {
            return _messages.FirstOrDefault(m => m.Id == Int(p, 1) && m.ReceiverId == SignedIn(session).Id)
                ?? throw new RpcError(404, "no message " + p[1]);
        }

        private JsonObject ToJson(User user)
        {
            return new JsonObject
            {
                ["name"] = user.Name, ["userId"] = user.Id, ["avatar_id"] = user.Avatar, ["registered"] = user.Registered,
                ["realname"] = user.RealName, ["hometown"] = user.HomeTown, ["languages"] = user.Languages
            };
        }

        /// <summary>
        /// The match counts follow from the games the user sits in: played once under way,
        /// finished once ended, won as the game's end gave it.
        /// </summary>
        private JsonObject Profile(User user, User viewer)
        {
            var seats = _games.Where(g => g.State != "open").SelectMany(g => g.Seats.Where(s => s.UserId == user.Id).Select(s => (game: g, seat: s))).ToList();
            int finished = seats.Count(s => s.game.State == "ended"), won = seats.Count(s => s.seat.State == "won");
            return new JsonObject
            {
                ["user"] = ToJson(user),
                ["mp_stats"] = new JsonObject { ["userId"] = user.Id, ["finished"] = finished, ["won"] = won },
                ["played_matches"] = seats.Count, ["finished_matches"] = finished, ["won_matches"] = won,
                ["on_watchlist"] = viewer != null && _watchlist.Any(w => w.UserId == viewer.Id && w.FriendId == user.Id)
            };
        }

        private JsonNode ToJson(WatchEntry entry)
        {
            return new JsonObject { ["id"] = entry.Id, ["user_id"] = entry.UserId, ["friend_id"] = entry.FriendId, ["friend_name"] = UserById(entry.FriendId).Name };
        }

        private JsonObject ToJson(Message message)
        {
            return new JsonObject
            {
                ["id"] = message.Id, ["author_id"] = message.AuthorId, ["author_name"] = UserById(message.AuthorId).Name,
                ["receiver_id"] = message.ReceiverId, ["timestamp"] = message.Timestamp, ["message"] = message.Text,
                ["last_message_id"] = message.LastMessageId
            };
        }

        private static JsonObject Info(Message message)
        {
            return new JsonObject { ["msg_id"] = message.Id, ["user_id"] = message.ReceiverId, ["read"] = message.Read, ["discarded"] = message.Discarded };
        }
    }
}
