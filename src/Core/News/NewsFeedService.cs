/*
 * Builds the news timeline shown to the player from local saves and cached web-service results.
 * The constructor subscribes to three web calls; each completion replaces one cached collection
 * and raises NewsChanged, and GetMessages rebuilds the whole list from the caches on every call,
 * newest first. Each entry carries a markup string with {{...}} placeholders, and text from
 * players or the server is XML-escaped before it is inserted. Global messages the player deleted
 * are kept as ids in a set that Save and Load write to and read from a serializer node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalsaNia.BW.Game.Core.Gamestate;
using GalsaNia.BW.Game.Core.Missions.Serialization;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.News
{
    public class NewsFeedService
    {
        public event EventHandler NewsChanged;

        SaveGameManager saveGameMgr;
        GameApplication _game;
        /// <summary>
        /// Set only by getGames_onComplete; null until the first response, in which case no
        /// multiplayer entries appear.
        /// </summary>
        IEnumerable<OnlineGameDescriptor> _myGames;
        IEnumerable<OnlineGameDescriptor> _currentGames;
        IEnumerable<Messaging.MessageBundle> _myUserMessages;
        IEnumerable<Messaging.GlobalMessage> _myGlobalMessages;
        /// <summary>
        /// Held apart from the cached global messages, so hidden ids stay hidden when a new
        /// response replaces that cache.
        /// </summary>
        HashSet<int> _deletedGlobalMessages;
        public NewsFeedService(GameApplication game)
        {
            _game = game;
            saveGameMgr = game.SaveGameManager;
            _deletedGlobalMessages = new HashSet<int>();

            // The handlers only store results and raise NewsChanged; the timeline is rebuilt only
            // when GetMessages is called again.
            game.Web.GameService.getGames.onComplete += getGames_onComplete;
            game.Web.PlayerService.getMessages.onComplete += getMessages_onComplete;
            game.Web.PlayerService.getGlobalMessages.onComplete += getGlobalMessages_onComplete;
        }

        /// <summary>
        /// The fill order does not decide the result, since all entries are sorted by Created at
        /// the end. The sort is deferred and runs when the caller enumerates, over the list built
        /// here.
        /// </summary>
        public IEnumerable<NewsMessage> GetMessages()
        {
            List<NewsMessage> messages = new List<NewsMessage>();
            fillSingleplayerMessages(messages);
            fillMultiplayerMessages(messages);
            fillPrivateMessages(messages);
            fillUserMessages(messages);

            return messages.OrderByDescending(news => news.Created);
        }

        /// <summary>
        /// Lists only games that have not ended and whose nextplayerId belongs to the signed-in
        /// user's player, i.e. games waiting for this user's move.
        /// </summary>
        private void fillMultiplayerMessages(List<NewsMessage> messages)
        {
            if (_game.Multiplayer.CurrentUser == null)
                return;
            
            if (_myGames != null)
            {
                foreach (var game in _myGames)
                {
                    if (game.state == "ended") continue;

                    OnlineGamePlayer currentPlayer = null;
                    // If several players share the id, the last one found is kept.
                    foreach (var player in game.players)
                    {
                        if (player.playerId == game.nextplayerId)
                            currentPlayer = player;
                    }
                    if (currentPlayer != null && currentPlayer.userId == _game.Multiplayer.CurrentUser.userId)
                    {
                        var news = new MultiplayerNewsMessage();
                        news.Created = game.updated;
                        news.Source = "Your turn!";
                        news.Icon = "multiplayer_back";
                        // Players are joined with a "versus" placeholder; a player with a null or
                        // empty name appears as the empty-slot placeholder. Game and player names
                        // are escaped.
                        news.Data = "<newsEntry action='resumeMultiplayerGame'>" +
                                       " <collapsed>" +
                                       "     <headline>{{timeline_contineMultiplayerGame}}</headline>" +
                                       "     <text>[-]" + EscapeXml(game.name) + " [ACADDE](" + String.Join(" {{timeline_contineMultiplayerGame_versus}} ",
                                         game.players.Select(elem => String.IsNullOrEmpty(elem.name) ? "{{timeline_contineMultiplayerGame_emptySlot}}" : EscapeXml(elem.name)).ToArray()) + "), {{timeline_contineMultiplayerGame_round}} " + game.currentRound + "</text>" +
                                       " </collapsed>" +
                                       "</newsEntry>";

                        news.Descriptor = game;
                        messages.Add(news);
                    }
                }
            }
        }

        private void fillPrivateMessages(List<NewsMessage> messages)
        {
            if (_myGlobalMessages != null)
            {
                foreach (var message in _myGlobalMessages)
                {
                    var dummyMsg = createGlobalDummyMessage(message);
                    if (dummyMsg != null)
                        messages.Add(dummyMsg);
                }
            }
        }
        /// <summary>
        /// Returns null for ids the player deleted, which fillPrivateMessages then skips.
        /// </summary>
        private NewsMessage createGlobalDummyMessage(Messaging.GlobalMessage message)
        {
            if (_deletedGlobalMessages.Contains(message.id))
                return null;
            string header = EscapeXml(message.header);
            // Text longer than 65 characters is cut to its first 65 plus " [...]"; a 100-character
            // text gives 65 characters and the marker. Escaping runs after the cut, so an entity
            // is never split.
            string hint = EscapeXml(message.text.Length > 65 ? message.text.Remove(65) + " [...]" : message.text);
            string text = message.text;

            //perform xml escaping
            text = EscapeXml(text);
            //special marker for paragraph
            text = text.Replace("\\p", "</text><text>");
            text = text.Replace("\\n", Environment.NewLine);

            // Runs over the escaped text. For each matched opening tag, string.Replace swaps every
            // copy of it for the end of the current text element plus a url element carrying the
            // link.
            for (Match m = Regex.Match(text, @"\[url=((https?:\/\/)?([\da-z\.-]+)\.([a-z\.]{2,6})([\/\w \.-]*)\/?)\]([^\[\]]+)\[/url\]");
                m.Success;
                m = m.NextMatch())
            {
                text = text.Replace("[url=" + m.Groups[1] + "]", "</text><url link='" + m.Groups[1] + "'>");
            }

            // Every closing tag ends the url element and opens a new text element, whether or not
            // its opening tag was matched above.
            text = text.Replace("[/url]", "</url><text>");

            //finally, embed the full text
            text = "<text>" + text + "</text>";

            NewsMessage news = new NewsMessage();
            news.msgId = message.id;
            // Stamped with the current time on each rebuild, so global messages sort among the
            // newest entries.
            news.Created = DateTime.Now;
            news.Source = "System";
            news.Icon = "hex_back";
            news.Data = "<newsEntry>" +
                           " <collapsed>" +
                           "     <headline>" + header + "</headline>" +
                           "     <text>" + hint + "</text>" +
                           " </collapsed>" +
                           " <expanded vertical-padding='20'>" +
                           "     <headline>" + header + "</headline>" +
                           text +
                           "     <button name='discard' onClick='deleteGlobalMessage' messageId='"+news.msgId+"'>{{messaging_btn_delete}}</button>" +
                           " </expanded>" +
                           "</newsEntry>";
            return news;
        }

        /// <summary>
        /// The ampersand is replaced first, so the entities added by the later replacements are not
        /// escaped a second time. Null comes back as null.
        /// </summary>
        private static string EscapeXml(string value)
        {
            if (value == null)
                return null;
            return value.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        /// <summary>
        /// The compose entry is added whenever a user is signed in, even before any messages have
        /// arrived; discarded bundles are skipped.
        /// </summary>
        private void fillUserMessages(List<NewsMessage> messages)
        {
            if (_game.Multiplayer.CurrentUser == null)
                return;
            var dummy = new NewsMessage();
            dummy.Created = DateTime.Now;
            dummy.Source = "New message";
            dummy.Icon = "icon_news_update";
            dummy.Data = "<newsEntry>" +
                         " <collapsed>" +
                         "     <headline>{{messaging_writeNew}}</headline>" +
                         "     <text>{{messaging_writeNew_clickHere}}</text>" +
                         " </collapsed>" +
                         " <expanded vertical-padding='20'>" +
                         "     <headline>{{messaging_newMessage}}</headline>" +
                         "     <input name='receiver' width='160'>{{messaging_receiver}}...</input>" +
                         "     <input name='message' width='440' lines='5'>{{messaging_message}}...</input>" +
                         "     <button onClick='sendMessage' name='submit'>{{messaging_btn_send}}</button>" +
                         " </expanded>" +
                         "</newsEntry>";
            messages.Add(dummy);

            if (_myUserMessages != null)
            {
                foreach (var message in _myUserMessages)
                {
                    if (message.info.discarded)
                        continue;
                    var msg = createMessageFromMessageBundle(message);
                    messages.Add(msg);
                }
            }
        }

        /// <summary>
        /// The read flag picks header prefix and icon. DateTime.Parse throws if the timestamp
        /// string cannot be read.
        /// </summary>
        private NewsMessage createMessageFromMessageBundle(Messaging.MessageBundle userMessage)
        {
            var news = new UserMessage();
            news.msgId = userMessage.message.id;
            news.Created = DateTime.Parse(userMessage.message.timestamp);
            if (userMessage.info.read)
            {
                news.Source = "{{messaging_header_prefix}} " + userMessage.message.author_name;
                news.Icon = "icon_news_opened";
            }
            else
            {
                news.Source = "{{messaging_header_prefix_new}} " + userMessage.message.author_name;
                news.Icon = "icon_news_closed";
            }
            // Source includes the author name, so it is escaped here before going into the markup.
            news.Data = "<newsEntry action='loadUserMessage'>" +
                        "<collapsed>" +
                        "   <headline>" + EscapeXml(news.Source) + "</headline>" +
                        "   <text>{{messaging_lbl_clickHere}}</text>" +
                        "</collapsed>" +
                        "</newsEntry>";
            return news;
        }

        private void fillSingleplayerMessages(List<NewsMessage> messages)
        {
            // Only the first save whose name does not contain "Autosave" is shown, in the order
            // GetSavegames returns.
            var savegame = saveGameMgr.GetSavegames().FirstOrDefault(desc => !desc.Name.Contains("Autosave"));
            if (savegame != null)
            {
                var news = createMessageFromDescrptor(savegame);
                messages.Add(news);
            }
        }
        private NewsMessage createMessageFromDescrptor(SaveGameDescriptor descriptor)
        {
            var news = new SavegameNewsMessage();
            // A missing map, or one failing the Uid check, falls back to the unknown-map key. Both
            // names are placed inside {{ }} below, so the display name is used as a placeholder
            // key too.
            var map = GameApplication.Instance.MapRepository.GetMapByGuid(descriptor.MapGuid);
            string mapName = (map != null && map.Uid != Guid.Empty)
                                 ? map.DisplayName
                                 : "loadGame_lbl_unkownMap";
            // Round is read from map/state/processor in the saved state; 0 when the attribute is
            // absent.
            var currentRound = descriptor.GameState.GetChildNode("map/state/processor").GetAttribute<int>("currentRound",0);
            news.Created = descriptor.Date;
            news.Source = "Continue Game";
            news.Icon = "icon_continue_game";
            news.Data = "<newsEntry action='loadSavegame'>" +
                           "<collapsed>" +
                           "   <headline>{{timeline_contineGame}}</headline>" +
                           "   <text>" + EscapeXml(descriptor.Name) + "</text>" +
                           "   <text>{{" + mapName + "}}, {{loadGame_lbl_round}} " + currentRound + "</text>" +
                           "</collapsed>" +
                           "</newsEntry>";
            news.Descriptor = descriptor;
            return news;
        }

        /// <summary>
        /// Replaces both game caches with the response and notifies listeners; entries change only
        /// on the next GetMessages call.
        /// </summary>
        private void getGames_onComplete(GetGamesResponse response)
        {
            _myGames = response.myGames;
            _currentGames = response.openGames;

            if (NewsChanged != null)
                NewsChanged(this, EventArgs.Empty);
        }
        private void getMessages_onComplete(GetMessagesResponse response)
        {
            _myUserMessages = response.messageBundle;
            if (NewsChanged != null)
                NewsChanged(this, EventArgs.Empty);
        }

        private void getGlobalMessages_onComplete(GetGlobalMessagesResponse response)
        {
            _myGlobalMessages = response.messages;
            if (NewsChanged != null)
                NewsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the cached bundle only: the discarded flag hides it in fillUserMessages. Stops
        /// at the first bundle with that id.
        /// </summary>
        public void DeleteMessageLocally(int msgId)
        {
            foreach (var msg in _myUserMessages)
            {
                if (msg.message.id == msgId)
                {
                    msg.info.deleted = true;
                    msg.info.discarded = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A repeated id returns early, so the profile is saved only when the set grows.
        /// </summary>
        public void DeleteGlobalMessage(int id)
        {
            if (_deletedGlobalMessages.Contains(id))
                return;
            _deletedGlobalMessages.Add(id);
            GameApplication.Instance.Profiles.SaveProfile();
        }

        /// <summary>
        /// Writes one child node per hidden id, with the id as an attribute.
        /// </summary>
        public void Save(IGraphSerializer node)
        {
            foreach (var msgId in _deletedGlobalMessages)
            {
                var child = node.CreateChildNode("deletedGlobalMessage");
                child.SetAttribute("id",msgId);
            }
        }
        public void Load(IGraphSerializer node)
        {
            _deletedGlobalMessages.Clear();
            foreach (var child in node.GetChildNodes("deletedGlobalMessage"))
            {
                // A missing id reads as 0 and is skipped, so id 0 never survives a save and load.
                var id = child.GetAttribute<int>("id", 0);
                if(id != 0 )
                    _deletedGlobalMessages.Add(id);
            }
        }
    }

    /// <summary>
    /// Links a your-turn entry to its online game.
    /// </summary>
    public class MultiplayerNewsMessage : NewsMessage
    {
        public OnlineGameDescriptor Descriptor { get; set; }
    }
}
