/*
 * Drives a chat session over a GalsaNiaServerConnection, with a GalsaNiaIrcProtocol on top of it.
 * Login opens the connection when none exists. The connection's Connected event then calls
 * chatLogin, which builds a new protocol object and registers as the multiplayer manager's current
 * user. State moves from disconnected through connecting and connected to loggedIn, and reaches
 * loggedIn only when the server's welcome arrives; each assignment raises StateChanged. A protocol
 * general error is passed on through ChatError and then runs the same teardown as Logout, which
 * unhooks the handlers, clears the channel cache, closes the connection and returns to
 * disconnected.
 */
using System.Collections.Generic;
using System.Net;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Multiplayer;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Chat
{
    public class ChatConnection
    {
        #region enums

        /// <summary>
        /// Listed in the order a successful login passes through them. disconnected is the enum's
        /// default value, so _state starts there on a new instance.
        /// </summary>
        public enum ChatState {
            disconnected, 
            connecting, 
            connected,
            loggedIn
        };

        #endregion

        #region delegates

        public delegate void StateChangeHandler(ChatState state);

        #endregion

        #region events

        public event StateChangeHandler StateChanged;
        public event GeneralErrorHandler ChatError;

        #endregion

        #region public properties

        public ChatState State
        {
            get { return _state; }
            // Raises StateChanged on every assignment, even when the value is unchanged. Listeners
            // can therefore get disconnected twice in a row when chatLogout runs with an open
            // connection.
            private set { 
                _state = value;
                if(StateChanged != null)
                    StateChanged.Invoke(_state);
            }
        }

        #endregion

        public ChatConnection(GameApplication gameApp)
        {
            _gameApp = gameApp;
            _multiplayer = _gameApp.Multiplayer;
        }

        /// <summary>
        /// make sure the connection is closed when the connection instance disappears
        /// </summary>
        ~ChatConnection() {
            if(_galsaNiaServerConnection != null)
                _galsaNiaServerConnection.Close();
        }
        
        #region public methods

        /// <summary>
        /// Only acts when disconnected. Without a connection it only starts connecting, and the
        /// login itself follows from the Connected handler rather than from this call.
        /// </summary>
        public void Login() {
            // we need to wait until we are disconnected
            if(State != ChatState.disconnected)
                return;

            if(_galsaNiaServerConnection == null) {
                connectToServer();
                return;
            }

            chatLogin();
        }

        public void Logout() {
            if(State == ChatState.loggedIn) {
                chatLogout();
            }
        }

        /// <summary>
        /// Returns null until a protocol exists. A known name reuses the cached IrcChannel, and
        /// Join is sent again in either case.
        /// </summary>
        public IrcChannel JoinChannel(string name) {
            if(_galsaNiaIRCprotocol == null)
                return null;

            IrcChannel targetChannel;

            // check if channel does already exists
            if(_channels.ContainsKey(name)) {
                targetChannel = _channels[name];
            } else {
                targetChannel = new IrcChannel(_galsaNiaIRCprotocol);
                targetChannel.name = name;
                _channels.Add(name, targetChannel);
            }

            // join channel
            targetChannel.Join();
            
            return targetChannel;
        }

        public void SendMessage(string receiver, string message) {
            if(_galsaNiaIRCprotocol == null)
                return;

            _galsaNiaIRCprotocol.SendPrivateMessage(receiver, message);
        }

        #endregion

        #region connection handling

        /// <summary>
        /// ConnectionFailed shares the Disconnected handler, so a failed attempt drops the
        /// connection object and returns to disconnected, which lets Login start over.
        /// </summary>
        private void connectToServer() {
            Logger.Log("Connect to chat server", LogLevel.Log);
            
            _galsaNiaServerConnection = new GalsaNiaServerConnection();

            State = ChatState.connecting;
            _galsaNiaServerConnection.Connected += _galsaNiaServerConnection_Connected;
            _galsaNiaServerConnection.ConnectionFailed += _galsaNiaServerConnection_Disconnected;
            _galsaNiaServerConnection.Disconnected += _galsaNiaServerConnection_Disconnected;
           // Host and port come from BW_CHAT_HOST and BW_CHAT_PORT, with built-in defaults. A
           // non-numeric port makes int.Parse throw before Connect is called.
           _galsaNiaServerConnection.Connect(System.Environment.GetEnvironmentVariable("BW_CHAT_HOST") ?? "203.0.113.10", int.Parse(System.Environment.GetEnvironmentVariable("BW_CHAT_PORT") ?? "6667"));
        }

        /// <summary>
        /// Runs from the Connected handler and from Login. With no current user it closes the
        /// connection and returns without building a protocol or changing State itself.
        /// </summary>
        private void chatLogin() {
            if(_galsaNiaServerConnection == null) {
                connectToServer();
                return;
            }

            // this should not really be null 
            if(_multiplayer.CurrentUser == null) {
                _galsaNiaServerConnection.Close();
                return;
            }

            Logger.Log("Login to chat", LogLevel.Log);

            // A new protocol is made for each login. The cache is cleared because every cached
            // IrcChannel was built on the previous protocol object.
            _galsaNiaIRCprotocol = new GalsaNiaIrcProtocol(_galsaNiaServerConnection);
            _channels.Clear();
            _galsaNiaIRCprotocol.GeneralError += _galsaNiaIRCprotocol_GeneralError;
            _galsaNiaIRCprotocol.NoSuchNickError+= _galsaNiaIRCprotocol_NoSuchNickError;
            _galsaNiaIRCprotocol.DisplayMessage += _galsaNiaIRCprotocol_DisplayMessage;
            _galsaNiaIRCprotocol.WelcomeReceived += _galsaNiaIRCprotocol_WelcomeReceived;

            { // trying a simple login
                OnlineUser user = _multiplayer.CurrentUser;
                string nick = user.name;

                // Registration goes PASS, then NICK, then USER, as IRC servers expect. USER takes
                // a username built from the user id, the local host name, and the nick as real
                // name.
                _galsaNiaIRCprotocol.Pass("CHAT_SERVER_PASSWORD");
                _galsaNiaIRCprotocol.Nick(nick);
                _galsaNiaIRCprotocol.User("player_" + user.userId, Dns.GetHostName(), "server", nick);
            }
        }

        /// <summary>
        /// State goes to disconnected first, so listeners see it before the handlers are detached
        /// and the connection closes.
        /// </summary>
        private void chatLogout() {
            Logger.Log("Logout from chat", LogLevel.Log);

            State = ChatState.disconnected;

            if(_galsaNiaIRCprotocol != null) {
                _galsaNiaIRCprotocol.GeneralError -= _galsaNiaIRCprotocol_GeneralError;
                _galsaNiaIRCprotocol.NoSuchNickError-= _galsaNiaIRCprotocol_NoSuchNickError;
                _galsaNiaIRCprotocol.DisplayMessage -= _galsaNiaIRCprotocol_DisplayMessage;
                _galsaNiaIRCprotocol.WelcomeReceived -= _galsaNiaIRCprotocol_WelcomeReceived;
                _galsaNiaIRCprotocol = null;
                _channels.Clear();
            }

            if(_galsaNiaServerConnection != null) {
                _galsaNiaServerConnection.Close();
                // Called directly so the connection's handlers are unhooked and the field cleared,
                // the same cleanup a server-side disconnect gets.
                _galsaNiaServerConnection_Disconnected();
            }
        }

        /// <summary>
        /// Login starts as soon as the socket is up; State passes through connected only until the
        /// welcome arrives.
        /// </summary>
        private void _galsaNiaServerConnection_Connected() {
            State = ChatState.connected;
            chatLogin();
        }

        /// <summary>
        /// Shared by ConnectionFailed, Disconnected and chatLogout. Clearing the field is what lets
        /// the next Login create a fresh connection.
        /// </summary>
        private void _galsaNiaServerConnection_Disconnected() {
            State = ChatState.disconnected;
            
            if(_galsaNiaServerConnection != null) {
                _galsaNiaServerConnection.Connected -= _galsaNiaServerConnection_Connected;
                _galsaNiaServerConnection.ConnectionFailed -= _galsaNiaServerConnection_Disconnected;
                _galsaNiaServerConnection.Disconnected -= _galsaNiaServerConnection_Disconnected;
                _galsaNiaServerConnection.Close();
                _galsaNiaServerConnection = null;
            }
        }

        /// <summary>
        /// ChatError listeners run before teardown, so State still holds its previous value while
        /// they run.
        /// </summary>
        private void _galsaNiaIRCprotocol_GeneralError(string error) {
            if(ChatError != null)
                ChatError.Invoke(error);
            chatLogout();
        }

        private void _galsaNiaIRCprotocol_NoSuchNickError(string nick) {
        }

        private void _galsaNiaIRCprotocol_DisplayMessage(string message) {
        }

        /// <summary>
        /// The only place loggedIn is set, so Logout does nothing until the welcome has arrived.
        /// </summary>
        private void _galsaNiaIRCprotocol_WelcomeReceived() {
            State = ChatState.loggedIn;
        }

        #endregion
        
        #region properties

        private GameApplication _gameApp;
        private MultiplayerGameManager _multiplayer;

        /// <summary>
        /// Keyed by channel name. Entries are valid only for the protocol that built them, which is
        /// why the cache is cleared on login and on logout.
        /// </summary>
        private Dictionary<string, IrcChannel> _channels = new Dictionary<string, IrcChannel>();

        private ChatState _state;

        private GalsaNiaServerConnection _galsaNiaServerConnection;
        private GalsaNiaIrcProtocol _galsaNiaIRCprotocol;

        #endregion

    }
}
