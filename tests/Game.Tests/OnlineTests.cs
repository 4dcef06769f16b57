/*
 * Drives the game's own online clients against a local server whose ports RunningGame.Server
 * gives, and also tests features that need no server. App is the shared running application, so
 * logins, event handlers and sessions carry over from one test to the next. LogIn signs ann in
 * only when no user is signed in. Answers arrive on later frames, so each test attaches a handler
 * to the onComplete event of a service call and then waits with Wait, which runs frames. Bob's
 * side uses separate channels: a JSON-RPC HttpClient with his own cookies, and a plain IRC socket
 * to the chat port.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Host;
using GalsaNia.BW.Game.Unity;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// Online play: against the stand-in server (login, community, chat) and without one
    /// (campaign progress, the loopback link).
    /// </summary>
    public class OnlineTests
    {
        private static GameApplication App
        {
            get { return RunningGame.App; }
        }

        /// <summary>
        /// Signs in as ann through the portal, as the login window does.
        /// </summary>
        private static void LogIn()
        {
            // Community and achievements start at login only while someone listens, as the
            // menu does.
            App.Multiplayer.LoginChanged -= OnLoginChanged;
            // Removing the handler before adding it keeps exactly one subscription however often
            // LogIn runs; removing a handler that is not subscribed does nothing.
            App.Multiplayer.LoginChanged += OnLoginChanged;
            // A user still signed in from an earlier test is kept, so a test that signs in as
            // someone else must log out afterwards.
            if (App.Multiplayer.CurrentUser == null)
                App.Multiplayer.Login("ann@example.invalid", "secret-a");
            // The wait ends only once the community has also initialized, not just when a user is
            // set.
            Assert.True(Wait(() => App.Multiplayer.CurrentUser != null && App.Community.initialized), "no login");
        }

        private static void OnLoginChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs frames, a few milliseconds apart so that the server's answers can arrive, for up
        /// to about ten seconds.
        /// </summary>
        private static bool Wait(Func<bool> condition)
        {
            // RunUntil runs at most 2000 frames, and each check first sleeps 5 ms, which gives the
            // roughly ten seconds.
            return RunningGame.RunUntil(() => { System.Threading.Thread.Sleep(5); return condition(); }, 2000);
        }

        [Fact]
        public void PortalLoginAutoLoginLogoutAndAWrongPassword()
        {
            int failed = 0;
            // The handler stores the server's error code; failed stays 0 until a failure arrives,
            // and the wait below looks for that change.
            App.Multiplayer.LoginFailed += (s, e) => failed = e.ErrorCode;
            // Logging out first makes the wrong password the only login attempt, whatever session
            // an earlier test left.
            App.Multiplayer.Logout();
            App.Multiplayer.Login("ann@example.invalid", "wrong");
            Assert.True(Wait(() => failed != 0));
            // The server answers a wrong password with error code 100, and no user is set.
            Assert.Equal(100, failed);
            Assert.Null(App.Multiplayer.CurrentUser);

            LogIn();
            Assert.Equal("ann", App.Multiplayer.CurrentUser.name);
            Assert.True(Wait(() => App.Multiplayer.CurrentOnlineProfile != null));
            // A successful login leaves a token in the local profile. Logging out clears the
            // token, and putting it back lets AutoLogin sign ann in without her password.
            string token = App.Profiles.CurrentProfile.LastLoginToken;
            Assert.NotNull(token);

            App.Multiplayer.Logout();
            Assert.Null(App.Multiplayer.CurrentUser);
            Assert.Null(App.Profiles.CurrentProfile.LastLoginToken);
            App.Profiles.CurrentProfile.LastLoginToken = token;
            App.Multiplayer.AutoLogin();
            Assert.True(Wait(() => App.Multiplayer.CurrentUser != null));
            Assert.Equal("ann", App.Multiplayer.CurrentUser.name);
        }

        [Fact]
        public void ProfilesWatchlistAndPrivateMessages()
        {
            LogIn();
            var community = App.Community;
            // The viewed profile is filled when the answer arrives; checking the name keeps a
            // profile viewed earlier from ending the wait.
            community.GetProfile("bob");
            Assert.True(Wait(() => community.CurrentlyViewedProfile != null && community.CurrentlyViewedProfile.user.name == "bob"));
            int bob = community.CurrentlyViewedProfile.user.userId;
            // The hometown given here is read back from the community's current user once the
            // server has stored it.
            community.UpdateProfile("1;1;1", "Ann", "eng-uk", "Harbour");
            Assert.True(Wait(() => community.CurrentUser.hometown == "Harbour"));

            community.AddUserToWatchlist("bob");
            Assert.True(Wait(() => community.GetCurrentUserWatchlist.Any(w => w.friend_name == "bob")));
            community.RemoveUserFromWatchlist("bob");
            // The watchlist must be empty again afterwards, so the test expects ann to watch
            // nobody except bob.
            Assert.True(Wait(() => !community.GetCurrentUserWatchlist.Any()));

            var players = App.Web.PlayerService;
            Core.Messaging.MessageBundle[] inbox = null;
            Core.WebServices.DataTransfer.GetMessageResponse read = null;
            // The handlers are attached to the player service's call objects, which the
            // community's methods also use, so they catch answers to both.
            players.getMessages.onComplete += r => inbox = r.messageBundle;
            players.getMessage.onComplete += r => read = r;
            bool sentOk = false, deleted = false;
            players.sendMessage.onComplete += r => sentOk = r.result;
            players.deleteMessage.onComplete += r => deleted = r.result;
            community.SendMessage("bob", "hello bob", 0);
            Assert.True(Wait(() => sentOk));
            // Ann's session lists her own inbox, whatever user it names.
            players.GetMessages(bob);
            Assert.True(Wait(() => inbox != null));
            // The message ann sent does not appear in her own inbox.
            Assert.DoesNotContain(inbox, m => m.message.message == "hello bob");
            using (var bobClient = BobSignedIn())
            {
                // Single requires bob's inbox to hold exactly one bundle, the message from ann.
                var received = ((JsonArray)Bob(bobClient, "userservice", "getMessages", bob)["messageBundle"]).Single()["message"];
                Assert.Equal("ann", (string)received["author_name"]);
                // Bob replies and names ann's message id as lastMessage, then deletes her message
                // from his inbox.
                Bob(bobClient, "userservice", "sendMessage", new { userId = bob, receiverName = "ann", message = "hello ann", lastMessage = (int)received["id"] });
                Bob(bobClient, "userservice", "deleteMessage", bob, (int)received["id"]);
            }

            int ann = community.CurrentUser.userId;
            // Resetting inbox makes the wait below end only on a freshly fetched list.
            inbox = null;
            players.GetMessages(ann);
            Assert.True(Wait(() => inbox != null));
            var sent = inbox.Single(m => m.message.message == "hello ann").message;
            Assert.Equal("bob", sent.author_name);
            // Reading bob's reply also returns the message it answered, ann's hello bob, as
            // last_message.
            players.GetMessage(ann, sent.id);
            Assert.True(Wait(() => read != null));
            Assert.Equal("hello bob", read.last_message.message);
            // Resetting here makes the list fetched after the deletion, not an older one, end the
            // next wait.
            inbox = null;
            players.DeleteMessage(ann, sent.id);
            Assert.True(Wait(() => deleted));
            players.GetMessages(ann);
            Assert.True(Wait(() => inbox != null));
            // The deleted reply no longer appears among ann's messages.
            Assert.DoesNotContain(inbox, m => m.message.id == sent.id);
        }

        [Fact]
        public void LoggingOutAndInAsAnotherUserSwitchesTheCommunityAndTheAchievements()
        {
            LogIn();
            // Ann's achievements must be loaded first, so that the switch below is seen replacing
            // them.
            Assert.True(Wait(() => App.Achievements.initialized));
            App.Multiplayer.Logout();
            bool listed = false;
            // The delegate is named so that finally can remove it; a handler left on the shared
            // service would keep firing in later tests.
            Core.Network.AsyncCall<Core.WebServices.DataTransfer.GetWatchlistResponse>.AsyncCallComplete onList = r => listed = true;
            App.Web.PlayerService.getWatchlist.onComplete += onList;
            try
            {
                App.Multiplayer.Login("bob@example.invalid", "secret-b");
                // Logging in as bob restarts the community and the achievements and also fetches
                // the watchlist; all four must happen before the checks run.
                Assert.True(Wait(() => App.Multiplayer.CurrentUser != null && App.Community.initialized && App.Achievements.initialized && listed));
                int bob = App.Multiplayer.CurrentUser.userId;
                Assert.Equal("bob", App.Community.CurrentUser.name);
                // Every stat now belongs to bob, and none is left over from ann.
                Assert.All(App.Achievements.userStats.Values, s => Assert.Equal(bob, s.user_id));
                App.Community.AddUserToWatchlist("ann");
                // The new watchlist entry is recorded under bob's user id.
                Assert.True(Wait(() => App.Community.GetCurrentUserWatchlist.Any(w => w.friend_name == "ann" && w.user_id == bob)));
                App.Community.RemoveUserFromWatchlist("ann");
                Assert.True(Wait(() => !App.Community.GetCurrentUserWatchlist.Any()));
            }
            finally
            {
                App.Web.PlayerService.getWatchlist.onComplete -= onList;
                // Logging out leaves no user signed in, so the next LogIn signs ann in again
                // instead of keeping bob.
                App.Multiplayer.Logout();
            }
        }

        /// <summary>
        /// Looks up a user through the community and returns the answer of getProfileByName. The
        /// handler is removed afterwards so that later lookups do not reach it. Each call returns
        /// fresh counts, which the online game test compares before and after the game.
        /// </summary>
        private static Core.Model.OnlineProfile Profile(string name)
        {
            Core.Model.OnlineProfile profile = null;
            Core.Network.AsyncCall<Core.Model.OnlineProfile>.AsyncCallComplete found = r => profile = r;
            App.Web.PlayerService.getProfileByName.onComplete += found;
            App.Community.GetProfile(name);
            Assert.True(Wait(() => profile != null));
            App.Web.PlayerService.getProfileByName.onComplete -= found;
            return profile;
        }

        private static int UserId(string name)
        {
            return Profile(name).user.userId;
        }

        [Fact]
        public void LeaguesAreCreatedJoinedWithTheirPasswordDetailedAndLeft()
        {
            LogIn();
            int ann = App.Multiplayer.CurrentUser.userId;
            var service = App.Web.LeagueService;
            Core.League.OnlineLeague league = null;
            bool? joined = null;
            Core.WebServices.DataTransfer.GetLeagueDetailsResponse details = null;
            Core.League.OnlineLeague[] mine = null, all = null;
            service.createLeague.onComplete += r => league = r.league;
            service.joinLeague.onComplete += r => joined = r.result;
            service.getLeagueDetails.onComplete += r => details = r;
            service.getMyLeagues.onComplete += r => mine = r.myLeagues;
            service.getLeagues.onComplete += r => all = r.leagues;

            // A GUID in the name makes each run create a new league, and the returned league names
            // ann, its creator, as owner.
            App.League.CreateLeague("Harbour League " + Guid.NewGuid().ToString("N"), "1", "pw");
            Assert.True(Wait(() => league != null));
            Assert.Equal("ann", league.owner);
            // Bob's league, which ann joins with its password.
            int bobs;
            using (var bobClient = BobSignedIn())
            {
                // Bob creates his own password-protected league through his client, and its id is
                // read from the league object in the answer.
                bobs = (int)Bob(bobClient, "leagueservice", "createLeague", new { name = "Bay League " + Guid.NewGuid().ToString("N"), image = "2", password = "pw2" })["league"]["id"];
            }
            App.League.JoinLeague(ann, bobs, "wrong");
            Assert.True(Wait(() => joined != null));
            // A wrong password gives a false result; joined is then reset so that the next wait
            // sees only the second answer.
            Assert.False(joined);
            joined = null;
            App.League.JoinLeague(ann, bobs, "pw2");
            Assert.True(Wait(() => joined != null));
            Assert.True(joined);
            App.League.GetLeagueDetails(bobs);
            Assert.True(Wait(() => details != null));
            // Members come back with bob, the owner, ahead of ann, who joined.
            Assert.Equal(new[] { "bob", "ann" }, details.member.Select(m => m.user.name));

            bool left = false;
            service.leaveLeague.onComplete += r => left = r.result;
            App.League.LeaveLeague(ann, bobs);
            Assert.True(Wait(() => left));
            App.League.GetMyLeagues(ann);
            Assert.True(Wait(() => mine != null));
            // After leaving, ann's own leagues still include hers but not bob's, and the full list
            // shows bob's league with one player left.
            Assert.DoesNotContain(mine, l => l.id == bobs);
            Assert.Contains(mine, l => l.id == league.id);
            App.League.GetLeagues();
            Assert.True(Wait(() => all != null));
            Assert.Contains(all, l => l.id == bobs && l.playerCount == 1);
        }

        [Fact]
        public void AchievementsLoadAtLoginSyncStatsUnlockAndReachSteam()
        {
            LogIn();
            var achievements = App.Achievements;
            Assert.True(Wait(() => achievements.initialized));
            // The achievement list holds id 7, which is used below.
            Assert.Contains(7, achievements.achievements.Keys);
            int before = achievements.userStats[1].value;
            achievements.IncreaseStat(1);
            achievements.SyncUserStats();
            // A stat raised while the sync is under way goes out with the next sync.
            achievements.IncreaseStat(1);
            // Only the first raise has been synced so far: with before at 5, the value becomes 6
            // here and 7 after the second sync.
            Assert.True(Wait(() => achievements.userStats[1].value == before + 1));
            achievements.SyncUserStats();
            Assert.True(Wait(() => achievements.userStats[1].value == before + 2));
            achievements.SetAchievement(7);
            Assert.True(Wait(() => achievements.userAchievements.ContainsKey(7)));
            // Setting achievement 7 moves it from the open achievements to the user's
            // achievements.
            Assert.DoesNotContain(7, achievements.user_open_achievements.Keys);

            // After one frame, the Steam object is read from SteamManager's non-public _instance
            // field by reflection, and its stored stats must hold the mission's key.
            achievements.UnlockMissionDoneAchievement(1);
            EngineLoop.RunFrames(1);
            var steam = (ManagedSteam.Steam)typeof(SteamAPI.SteamManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.SteamManager);
            Assert.Contains("M1_PRIMARY_GOALS", steam.Stats.Stored);
        }

        [Fact]
        public void CustomMapsUploadListDownloadRateAndDelete()
        {
            LogIn();
            MapData skirmish = null;
            // The Skirmish map's data is fetched first, because its XML is what gets uploaded.
            App.MapRepository.GetMapDataByGuid(Program.FindMap("Skirmish").Uid, d => skirmish = d);
            Assert.True(Wait(() => skirmish != null));
            // The descriptor copies Skirmish but gets a new uid and display name, so the server
            // stores it as a new map.
            var upload = new Core.Model.OnlineMapDescriptor(Program.FindMap("Skirmish")) { uid = Guid.NewGuid().ToString(), displayName = "Uploaded skirmish" };
            var maps = App.Web.MapService;
            bool? stored = null;
            // The wait needs success to be true; a false answer leaves it waiting until the time
            // runs out.
            maps.updateMap.onComplete += r => stored = r.success;
            maps.UpdateMap(upload, skirmish.Data);
            Assert.True(Wait(() => stored == true));

            MapDescriptor listed = null;
            // Only refreshes of custom maps are looked at, and each one sets listed to the
            // uploaded map, or to null when that refresh lacks it.
            EventHandler<MapRefreshEventArgs> onRefresh = (s, e) =>
            {
                if (e.Classification == MapClassification.Custom)
                    listed = e.Maps.FirstOrDefault(m => m.Uid == new Guid(upload.uid));
            };
            App.MapRepository.OnMapsRefreshed += onRefresh;
            App.MapRepository.RefreshCustomMapRepository();
            Assert.True(Wait(() => listed != null));
            MapData downloaded = null;
            App.MapRepository.GetMapDataByGuid(listed.Uid, d => downloaded = d);
            Assert.True(Wait(() => downloaded != null));
            // The downloaded map keeps the Skirmish width of 14, which shows that the uploaded XML
            // came back.
            Assert.Equal("14", downloaded.Data.GetAttribute("width"));

            Core.Model.MapRating[] ratings = null;
            maps.getMapRatings.onComplete += r => ratings = r.ratings;
            bool rated = false;
            maps.submitMapRating.onComplete += r => rated = r.result;
            // This 4 becomes the map's only rating, so the refreshed listing below must show an
            // average of exactly 4.
            maps.SubmitMapRating(listed.MapId, "fun", 4, 1);
            Assert.True(Wait(() => rated));
            maps.GetMapRatings(listed.MapId);
            Assert.True(Wait(() => ratings != null && ratings.Length == 1));
            Assert.Equal("ann", ratings[0].user.name);
            // Resetting listed lets only the new refresh end the wait.
            listed = null;
            App.MapRepository.RefreshCustomMapRepository();
            Assert.True(Wait(() => listed != null));
            Assert.Equal(4f, listed.AverageRating);

            bool deleted = false;
            maps.deleteMap.onComplete += r => deleted = r.success;
            maps.DeleteMap(listed.MapId);
            Assert.True(Wait(() => deleted));
            listed = null;
            bool refreshed = false;
            // This handler ends the wait on any refresh, because after the deletion listed stays
            // null and could not end it.
            App.MapRepository.OnMapsRefreshed += (s, e) => refreshed = true;
            App.MapRepository.RefreshCustomMapRepository();
            Assert.True(Wait(() => refreshed));
            App.MapRepository.OnMapsRefreshed -= onRefresh;
            // The deleted map is missing from the last custom refresh.
            Assert.Null(listed);
        }

        /// <summary>
        /// Bob's own client, signed in, with his own session cookie.
        /// </summary>
        private static System.Net.Http.HttpClient BobSignedIn()
        {
            // A cookie container of its own keeps bob's session apart from ann's in the game
            // client, and the login call stores his cookie in it.
            var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { CookieContainer = new System.Net.CookieContainer() });
            Bob(client, "userservice", "login", "bob", "secret-b", "1.0.0");
            return client;
        }

        /// <summary>
        /// A JSON-RPC call of bob's own client, with his own session cookie.
        /// </summary>
        private static JsonNode Bob(System.Net.Http.HttpClient client, string service, string method, params object[] parameters)
        {
            // The arguments become the params array in order: a single anonymous object becomes a
            // one-element array that holds that object, and plain values become positional
            // parameters. The id is always 1.
            var body = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = JsonSerializer.SerializeToNode(parameters), ["id"] = 1 };
            // Posts to /api/<service>.php on the server's web port and blocks until the answer
            // arrives.
            var reply = client.PostAsync("http://127.0.0.1:" + RunningGame.Server.WebPort + "/api/" + service + ".php", new System.Net.Http.StringContent(body.ToJsonString())).Result;
            var answer = JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
            // Any JSON-RPC error fails the test at once; otherwise the result member is returned.
            Assert.Null(answer["error"]);
            return answer["result"];
        }

        /// <summary>
        /// Wraps an order in an order element and serializes it with the game's own OrderFactory,
        /// which gives the text that logOrders takes as orderData.
        /// </summary>
        private static string Packed(Order order)
        {
            var document = new System.Xml.XmlDocument();
            var node = document.CreateElement("order");
            document.AppendChild(node);
            var serializer = new Core.Resources.XmlHelper(node);
            OrderFactory.SerializeOrder(order, serializer);
            return serializer.GetAsString();
        }

        [Fact]
        public void AnOnlineGameIsCreatedEnteredPlayedByTurnsSavedAndAborted()
        {
            LogIn();
            // Bob's id comes from his profile, because the game lists both players by id.
            int ann = App.Multiplayer.CurrentUser.userId, bob = UserId("bob");
            var hotSeat = Program.FindMap("Hot Seat");
            int created = 0;
            App.Web.GameService.createGame.onComplete += r => created = r.id;
            // Ann takes team 1 and bob team 2 in a game on the Hot Seat map; created stays 0 until
            // the server answers with the new id.
            App.Multiplayer.CreateGame("Duel", hotSeat.Uid, new[]
            {
                new Core.Model.OnlineGamePlayer { userId = ann, team = 1, name = "ann", color = "#C03020" },
                new Core.Model.OnlineGamePlayer { userId = bob, team = 2, name = "bob", color = "#2040C0" }
            }, 0);
            Assert.True(Wait(() => created != 0));
            App.Multiplayer.RefreshGames();
            // RunningGames stays null until a refresh has been answered, hence the null check.
            Assert.True(Wait(() => App.Multiplayer.RunningGames != null && App.Multiplayer.RunningGames.Any(g => g.gameId == created)));

            int open = 0;
            App.Web.GameService.createOpenGame.onComplete += r => open = r.id;
            // The second seat has no user, so the game stays open until bob joins it as team 2
            // further down.
            App.Multiplayer.CreateOpenGame("Open duel", hotSeat.Uid, new[]
            {
                new Core.Model.OnlineGamePlayer { userId = ann, team = 1, color = "#C03020" },
                new Core.Model.OnlineGamePlayer { team = 2, color = "#2040C0" }
            }, 0);
            Assert.True(Wait(() => open != 0));

            // Games are entered from the menu, outside a running game.
            var handler = (GameStateHandler)App.StateHandler;
            handler.LeaveGame();
            Assert.True(Wait(() => !handler.Loading && handler.CurrentState == "start"));
            bool caughtUp = false;
            // This is set when the game service answers a getOrders call, which is the catching up
            // checked below.
            App.Web.GameService.getOrders.onComplete += r => caughtUp = true;
            App.Multiplayer.EnterGame(created);
            // Entering loads the map, and unit 1 appearing shows that the map is in place.
            Assert.True(Wait(() => App.Multiplayer.IsOnlineGameRunning && !handler.Loading && App.Game.Units.GetUnit(1) != null));
            // Bob's team is played as a remote player in ann's client.
            Assert.Equal(Core.Game.PlayerType.Remote, App.Game.Processor.GetPlayer(2).PlayerType);
            // The client first asks for turns and orders it has missed before it sends its own.
            Assert.True(Wait(() => caughtUp));
            var tank = App.Game.Units.GetUnit(1);
            RunningGame.Move(tank, new Hex(5, 3));
            // Bob's factory, and beside it ann's hacker, which takes it.
            var factory = App.Game.Units.Spawn(App.Game.Units.GetFreeUnitId(), "factory", 2, new Hex(6, 2), SegmentDirection.North);
            var hacker = App.Game.Units.Spawn(App.Game.Units.GetFreeUnitId(), "hacker", 1, new Hex(7, 2), SegmentDirection.North);
            // The hacker, spawned during ann's turn, receives team 1's turn start before it acts.
            hacker.TurnStarted(App.Game.Processor.GetPlayer(1), false);
            // Stat 48 is read now so that the increase after the takeover can be counted.
            int conquered = App.Achievements.userStats[48].value;
            RunningGame.Play(new UnitInteractOrder(hacker, factory));
            // Ending the turn hands it to team 2, and the wait makes sure everything from ann's
            // turn has been sent.
            RunningGame.EndTurn();
            Assert.Equal(2, App.Game.Processor.CurrentPlayer.Team);
            Assert.True(Wait(() => !App.Multiplayer.IsSending()));

            using (var bobClient = BobSignedIn())
            {
                // Bob sees the open game, joins it as team 2 and enters the duel; the duel's only
                // turn so far holds ann's MoveOrder.
                Assert.Contains((JsonArray)Bob(bobClient, "gameservice", "getGames", new { })["openGames"], g => (int)g["gameId"] == open);
                Bob(bobClient, "gameservice", "joinGame", new { gameId = open, team = 2 });
                Bob(bobClient, "gameservice", "enterGame", new { gameId = created });
                var turns = (JsonArray)Bob(bobClient, "gameservice", "getTurns", new { lastKnownTurn = 0 })["turns"];
                Assert.Contains("MoveOrder", (string)turns.Single()["turnData"]);

                // Bob's orders continue the numbering of ann's dispatcher with an end of turn
                // followed by a begin of turn, and they close turn 2.
                int next = App.Game.OrderDispatcher.NextOrderId;
                var orders = new Order[]
                {
                    new PlayerOrder(App.Game.Processor, PlayerOrder.ActionType.EndTurn) { Id = next },
                    new PlayerOrder(App.Game.Processor, PlayerOrder.ActionType.BeginTurn) { Id = next + 1 }
                };
                Bob(bobClient, "gameservice", "logOrders", new { turnId = 2, closeTurn = true, gameValue = 0, orders = orders.Select(o => new { orderId = o.Id, orderData = Packed(o) }).ToArray() });
            }
            // Ann's client plays bob's orders back, so the turn returns to team 1 with nothing
            // left to dispatch.
            Assert.True(Wait(() => App.Game.Processor.CurrentPlayer.Team == 1 && App.Game.OrderDispatcher.IsEmpty));
            // The building changed hands in an online game: the stat counts it on the server.
            Assert.Equal(1, factory.Team);
            App.Achievements.SyncUserStats();
            Assert.True(Wait(() => App.Achievements.userStats[48].value == conquered + 1));

            // Ann's next order goes out, and with it the autosave taken when bob's turn ended. She
            // ends her turn while that autosave is uploading; her end of turn still reaches bob.
            bool uploading = false;
            // On the first logOrders answer that arrives while something is still being sent,
            // which is the autosave upload, ann's end of turn is injected and dispatched at once.
            // The uploading flag makes this happen only once.
            App.Web.GameService.logOrders.onComplete += r =>
            {
                if (uploading || !App.Multiplayer.IsSending())
                    return;
                uploading = true;
                App.Input.InjectOrder(new PlayerOrder(App.Game.Processor, PlayerOrder.ActionType.EndTurn));
                App.Game.OrderDispatcher.Dispatch(0);
            };
            // The sleep order is ann's next order, and it starts the sending.
            RunningGame.Play(new SleepOrder(tank));
            Core.Model.OnlineGamePlayer[] players = null;
            App.Web.GameService.getPlayers.onComplete += r => players = r.players;
            // The wait ends once the handler has fired and nothing is left to send.
            Assert.True(Wait(() => uploading && !App.Multiplayer.IsSending()));
            using (var bobClient = BobSignedIn())
                Assert.Contains((JsonArray)Bob(bobClient, "gameservice", "getOrders", new { turnId = 3 })["orders"], o => ((string)o["orderData"]).Contains("PlayerOrder"));
            App.Multiplayer.GetPlayers();
            Assert.True(Wait(() => players != null));
            // Ann's player entry now carries the uploaded autosave.
            Assert.NotNull(players.Single(p => p.userId == ann).savegame);

            var annBefore = Profile("ann");
            var bobBefore = Profile("bob");
            bool ended = false;
            // ended becomes true only when the mission ends without team 1 winning.
            App.Game.Mission.MissionEnded += (s, e) => ended = !e.MissionEnd.IsTeamVictorious(1);
            App.Multiplayer.AbortOnlineGame();
            Assert.True(Wait(() => ended));
            App.Multiplayer.RefreshGames();
            // Aborting ends the duel on the server, while the open game keeps running.
            Assert.True(Wait(() => App.Multiplayer.RunningGames.Single(g => g.gameId == created).state == "ended"));
            Assert.Equal("running", App.Multiplayer.RunningGames.Single(g => g.gameId == open).state);
            App.Multiplayer.LeaveOnlineGame();

            // The profiles count the finished game: bob won it, ann did not.
            var annAfter = Profile("ann");
            var bobAfter = Profile("bob");
            // Ann's played count stays the same while her finished count rises by one, and
            // mp_stats repeat the profile counts.
            Assert.Equal(annBefore.played_matches, annAfter.played_matches);
            Assert.Equal(annBefore.finished_matches + 1, annAfter.finished_matches);
            Assert.Equal(annBefore.won_matches, annAfter.won_matches);
            Assert.Equal(bobBefore.finished_matches + 1, bobAfter.finished_matches);
            Assert.Equal(bobBefore.won_matches + 1, bobAfter.won_matches);
            Assert.Equal(bobAfter.won_matches, bobAfter.mp_stats.won);
            Assert.Equal(annAfter.finished_matches, annAfter.mp_stats.finished);
            Assert.True(annAfter.played_matches >= annAfter.finished_matches && annAfter.finished_matches > 0);
        }

        [Fact]
        public void TheNewsFeedShowsTheLatestSaveGamesOnTurnAndGlobalMessages()
        {
            RunningGame.StartMap("Hot Seat");
            // This local savegame is the source of the Continue Game entry checked below.
            App.SaveGameManager.CreateSavegame("news save");
            LogIn();
            int bob = UserId("bob");
            int created = 0;
            App.Web.GameService.createGame.onComplete += r => created = r.id;
            // A game in which ann holds team 1 gives her a Your turn! entry once the games are
            // refreshed.
            App.Multiplayer.CreateGame("News duel", Program.FindMap("Hot Seat").Uid, new[]
            {
                new Core.Model.OnlineGamePlayer { userId = App.Multiplayer.CurrentUser.userId, team = 1, color = "#C03020" },
                new Core.Model.OnlineGamePlayer { userId = bob, team = 2, color = "#2040C0" }
            }, 0);
            Assert.True(Wait(() => created != 0));
            App.Multiplayer.RefreshGames();
            // Global messages come from the server, and the one that contains Server news must
            // appear in the feed.
            App.Community.GetGlobalMessages();
            Assert.True(Wait(() => App.News.GetMessages().Any(n => n.Source == "Your turn!") && App.News.GetMessages().Any(n => n.Data.Contains("Server news"))));
            Assert.Contains(App.News.GetMessages(), n => n.Source == "Continue Game");

            var global = App.News.GetMessages().First(n => n.Data.Contains("Server news"));
            // The deleted global message stays out of the feed even after the profile is loaded
            // again.
            App.News.DeleteGlobalMessage(global.msgId);
            App.Profiles.LoadProfile();
            Assert.DoesNotContain(App.News.GetMessages(), n => n.Data.Contains("Server news"));
        }

        /// <summary>
        /// A copy of a channel's users or messages. The chat's socket thread fills them while
        /// this thread copies, so a copy that meets a change in progress is taken again.
        /// </summary>
        private static T[] Copy<T>(System.Collections.Generic.IEnumerable<T> items)
        {
            while (true)
            {
                try
                {
                    // The loop ends only on a successful copy, with no pause between tries;
                    // callers still treat each copied entry as possibly null.
                    return items.ToArray();
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                }
            }
        }

        [Fact]
        public void ChatLoginJoinUsersMessagesPartAndLogout()
        {
            LogIn();
            var chat = App.Chat;
            chat.Login();
            // The wait ends once the chat's state reaches loggedIn.
            Assert.True(Wait(() => chat.State == Core.Chat.ChatConnection.ChatState.loggedIn));
            var lobby = chat.JoinChannel("#lobby");
            // Ann appears among the lobby's users once her join has been answered.
            Assert.True(Wait(() => Copy(lobby.Users).Any(u => u?.name == "ann")));

            // bob, on a plain IRC connection of his own.
            using (var bob = new System.Net.Sockets.TcpClient("127.0.0.1", RunningGame.Server.ChatPort))
            {
                // A read that waits more than five seconds fails instead of blocking the test.
                bob.ReceiveTimeout = 5000;
                var stream = bob.GetStream();
                var reader = new System.IO.StreamReader(stream);
                // IRC lines end in CR LF, and AutoFlush sends each line as soon as it is written.
                var writer = new System.IO.StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                // NICK and USER register bob, and JOIN then puts him in the lobby.
                writer.WriteLine("NICK bob");
                writer.WriteLine("USER player_2 host server bob");
                writer.WriteLine("JOIN #lobby");
                Assert.True(Wait(() => Copy(lobby.Users).Any(u => u?.name == "bob")));
                writer.WriteLine("PRIVMSG #lobby :hi ann");
                Assert.True(Wait(() => Copy(lobby.Messages).Any(m => m?.sender == "bob" && m.message == "hi ann")));

                chat.SendMessage("#lobby", "hi bob");
                // Lines before ann's message, such as the server's replies to bob's registration
                // and join, are skipped up to the first PRIVMSG.
                string line;
                do
                    line = reader.ReadLine();
                while (line != null && !line.Contains("PRIVMSG"));
                // The prefix carries ann's nick, the user player_1 and the host.
                Assert.Equal(":ann!player_1@127.0.0.1 PRIVMSG #lobby :hi bob", line);

                // Twenty lines each way keep the connection open. Each way has its turn: the
                // channel takes ann's own lines on this thread and bob's on the socket's, and
                // does not guard its history against both at once.
                bool dropped = false;
                // The |= keeps dropped set once any disconnected state has been seen, whatever
                // states follow.
                Core.Chat.ChatConnection.StateChangeHandler watch = s => dropped |= s == Core.Chat.ChatConnection.ChatState.disconnected;
                chat.StateChanged += watch;
                for (int i = 0; i < 20; i++)
                    writer.WriteLine("PRIVMSG #lobby :from bob " + i);
                // All twenty of bob's lines must be in the channel before ann sends hers.
                Assert.True(Wait(() => Copy(lobby.Messages).Count(m => m?.message?.StartsWith("from bob") == true) == 20));
                for (int i = 0; i < 20; i++)
                    chat.SendMessage("#lobby", "from ann " + i);
                // Ann's lines must reach bob in order, each as the very next line he reads.
                for (int i = 0; i < 20; i++)
                    Assert.Equal(":ann!player_1@127.0.0.1 PRIVMSG #lobby :from ann " + i, reader.ReadLine());
                chat.StateChanged -= watch;
                Assert.False(dropped);

                lobby.Part();
                // Lines are read up to the PART, which must come from ann.
                do
                    line = reader.ReadLine();
                while (line != null && !line.Contains("PART"));
                Assert.StartsWith(":ann!", line);

                // After a new login the channel is joined again on the new connection.
                chat.JoinChannel("#harbour");
                chat.Logout();
                // Logout sets the state to disconnected at once, without running a frame.
                Assert.Equal(Core.Chat.ChatConnection.ChatState.disconnected, chat.State);
                chat.Login();
                Assert.True(Wait(() => chat.State == Core.Chat.ChatConnection.ChatState.loggedIn));
                // Joining after the new login returns the channels to check, and harbour's user
                // list must show ann on the new connection.
                var lobbyAgain = chat.JoinChannel("#lobby");
                var harbour = chat.JoinChannel("#harbour");
                Assert.True(Wait(() => Copy(harbour.Users).Any(u => u?.name == "ann")));
                writer.WriteLine("JOIN #harbour");
                writer.WriteLine("PRIVMSG #harbour :welcome back");
                writer.WriteLine("PRIVMSG #lobby :still here");
                Assert.True(Wait(() => Copy(harbour.Messages).Any(m => m?.message == "welcome back") && Copy(harbour.Users).Any(u => u?.name == "bob")));
                // Each channel keeps only its own messages.
                Assert.True(Wait(() => Copy(lobbyAgain.Messages).Any(m => m?.message == "still here")));
                // welcome back was sent to #harbour only.
                Assert.DoesNotContain(Copy(lobbyAgain.Messages), m => m?.message == "welcome back");
            }
            chat.Logout();
            Assert.Equal(Core.Chat.ChatConnection.ChatState.disconnected, chat.State);

            // A connection the server closes is seen as closed at the next message.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var connection = new Core.Chat.GalsaNiaServerConnection();
            bool disconnected = false;
            connection.Disconnected += () => disconnected = true;
            connection.Connect("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            // The server side accepts the connection and closes it at once, so the link is already
            // dead when messages are queued.
            listener.AcceptTcpClient().Close();
            listener.Stop();
            // A PING is queued on every check, and the wait ends once Disconnected has fired.
            Assert.True(Wait(() => { connection.QueueMessage("PING x"); return disconnected; }));
            connection.Close();
        }

        [Fact]
        public void AWonCampaignMissionUnlocksTheNextNodeAndRecordsTheScore()
        {
            var handler = (GameStateHandler)App.StateHandler;
            // The campaign map is looked up by its GUID, and its data comes from the map
            // repository.
            var descriptor = Program.FindMap("c0a80101-0000-4000-8000-000000000001");
            MapData data = null;
            App.MapRepository.GetMapDataByGuid(descriptor.Uid, d => data = d);
            // The test allows at most 100 frames for the data and then 1000 for the game to finish
            // loading.
            EngineLoop.RunUntil(() => data != null, 100);
            handler.StartGame(data.Data, descriptor.GetPlayers(App.I18n), 1, 1, descriptor.Uid);
            EngineLoop.RunUntil(() => !handler.Loading, 1000);
            // Node 2 of campaign 1 is still locked before the mission is won.
            Assert.False(App.CampaignManager.IsNodeUnlocked(1, 2));

            // The score is set before the win target succeeds. No frames run before the checks, so
            // the unlock, the start window for the next node and the high score of 42 must follow
            // at once.
            App.Game.Variables.SetValue("challenge_score", 42);
            App.Game.Mission.MissionTargets.Single(t => t.Name == "win").State = MissionTarget.MissionState.Success;
            Assert.True(App.CampaignManager.IsNodeUnlocked(1, 2));
            Assert.Equal("campaignID=1,nodeID=2", handler.StartupInfo.StartWindowParams);
            Assert.Contains(App.HighScoreManager.getScores(descriptor.Uid), s => s.value == 42);
            handler.StartupInfo = null;

            App.Profiles.LoadProfile();
            // The unlock is still there after the profile is loaded again.
            Assert.True(App.CampaignManager.IsNodeUnlocked(1, 2));
        }

        /// <summary>
        /// This field is static so that the static OnData can fill it, and the test resets it
        /// before use.
        /// </summary>
        private static string _received;

        private static void OnData(object sender, EventArgs e)
        {
            // The handler is typed on EventArgs, so the text is read from the args' Data property
            // by reflection.
            _received = (string)e.GetType().GetProperty("Data").GetValue(e);
        }

        [Fact]
        public void TheLoopbackLinkCarriesTheNoticeOfEachOrder()
        {
            RunningGame.StartMap("Hot Seat");
            // A second NetworkManager, with its own dispatcher and registry, acts as the peer
            // across the loopback link.
            var other = new NetworkManager(new OrderDispatcher(new ObjectRegistry()));
            // The game keeps the received text's event internal; the test listens to it as a peer.
            var dataReceived = typeof(NetworkManager).GetEvent("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            EventHandler<EventArgs> onData = OnData;
            // GetAddMethod(true) reaches the non-public add accessor, and the delegate is rebuilt
            // from the static OnData with the event's own handler type.
            dataReceived.GetAddMethod(true).Invoke(other, new object[] { Delegate.CreateDelegate(dataReceived.EventHandlerType, onData.Target, onData.Method) });
            _received = null;

            App.Network.StartListen();
            other.TryConnect();
            // The engine does not run the peer, so each check updates it by hand with the frame's
            // time; both ends must report Connected within 300 frames.
            Assert.True(RunningGame.RunUntil(() => { other.Update(Time.deltaTime); return App.Network.Connected && other.Connected; }, 300));

            RunningGame.EndTurn();
            // Ending the turn executes orders, and the peer must then receive a notice that starts
            // with An Order was executed.
            Assert.True(RunningGame.RunUntil(() => { other.Update(Time.deltaTime); return _received != null; }, 300));
            Assert.StartsWith("An Order was executed", _received);
        }
    }
}
