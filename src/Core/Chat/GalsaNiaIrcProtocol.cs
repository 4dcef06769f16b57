using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Chat
{
    public class GalsaNiaIrcProtocol
    {
        // IRC suggests some characters have special meaning and should be escaped when sending. (see RFC1459. Section 2.2)
        // Those characters are: lower and upper case character ranges (a-z and A-Z), [ ] \ ` _ ^ { | }

        public const string REGEX_SPECIAL = "\\[\\]\\\\`_\\^{}\\|"; // Regex for special characters, to escape

        // Full protocol specified in RFC 2812 http://www.ietf.org/rfc/rfc2812.txt



        // __________ Constants __________
        // IRC Messages specified in RFC1459 and RFC 2812. 
        // Times are marked in round brackets.
        public const string IRC_LINE_TERMINATOR = "\r\n";
        public const string PREFIX_INDICATOR = ":";

        // Commands
        public const string COMMAND_PASSWORD = "PASS"; // (5.1. Connection Registration: Password message)
        public const string COMMAND_NICK = "NICK"; // (5.1. Connection Registration: Nickname message)
        public const string COMMAND_USER = "USER"; // (5.1. Connection Registration: User message)
        public const string COMMAND_PING = "PING"; // (4.6.1  Keepalive: ping message)
        public const string COMMAND_NAMES = "NAMES"; // (3.2.15 List command: Names message)
        public const string COMMAND_PONG = "PONG"; // (4.6.1  Keepalive: pong message)
        public const string COMMAND_LIST = "LIST"; // (3.2.15 List command: List message)
        public const string COMMAND_JOIN = "JOIN"; // (3.2.1  Join Channel)
        public const string COMMAND_PART = "PART"; // (3.2.2  Leave Channel)
        public const string COMMAND_QUIT = "QUIT"; // (3.1.7 Quit)
        public const string COMMAND_NOTICE = "NOTICE"; // (3.2.5 Notice)
        public const string COMMAND_PRIVATE_MESSAGE = "PRIVMSG"; // (3.3.1 Private Message)
        public const string COMMAND_ERROR = "ERROR"; // (3.7.4 Error)

        // Messages from server to client
        public const string REPLY_WELCOME = "001"; // "Welcome to the Internet Relay Network (RFC 2812: 5.1. Connection Registration: RPL_WELCOME)
        public const string REPLY_YOURHOST = "002"; // "Your host is (RFC 2812: 5.1. Connection Registration: RPL_YOURHOST"
        public const string REPLY_CREATED = "003"; // "This server was created ..."
        public const string REPLY_MYINFO = "004"; // ServerName, version, available umodes, available channel modes 
        public const string REPLY_BOUNCE = "005"; // Servers use this to either tell when other servers are too full, or to set a set of protocols the server understands.
        public const string REPLY_UNIQUE_ID = "042";
        public const string REPLY_HIGHEST_CONNECTION_COUNT = "250";
        public const string REPLY_LIST_USERCLIENTS = "251";
        public const string REPLY_LIST_USERCHANNELS = "254";
        public const string REPLY_LIST_USERME = "255";
        public const string REPLY_CURRENT_LOCAL_USERS = "265";
        public const string REPLY_CURRENT_GLOBAL_USERS = "266";
        public const string REPLY_LIST_START = "321"; // (3.2.16 List message: RPL_LISTSTART)
        public const string REPLY_LIST = "322"; // (3.2.16 List message: RPL_LIST)
        public const string REPLY_LISTEND = "323"; // (3.2.16 List message: RPL_LISTEND)
        public const string REPLY_NAME_REPLY = "353"; //(3.2.17 Names Message/reply)
        public const string REPLY_END_OF_NAMES = "366"; // ( 3.2.17  Names message / RPL_ENDOFNAMES)


        // Error messages per commands
        public const string ERROR_NO_SUCH_NICK = "401";
        public const string ERROR_UNKNOWN_COMMAND = "421"; // (5.1. Connection Registration: ERR_UNKNOWNCOMMAND)
        public const string ERROR_NO_MOTD = "422"; // ":MOTD File is missing" (RFC 2812 5.1 Connection Registration: ERR_NOMOTD)
        public const string ERROR_NO_NICKNAME_GIVEN = "431";
        public const string ERROR_NOT_ENOUGH_PARAMETERS = "461"; // "<command> :Not enough parameters" (RFC 2812 5.1 Connection Registration)
        public const string ERROR_PASSWORD_INCORRECT = "464"; // ":Password incorrect"(RFC 2812 5.1 Connection Registration: ERR_PASSWDMISMATCH)



        // __________ Events __________
        public event DisplayMessageHandler DisplayMessage;
        public event NotificationReceivedHandler NotificationReceived;
        public event WelcomeReceivedHandler WelcomeReceived;
        public event ChannelReceivedHandler ChannelReceived;
        public event UserChannelEventHandler UserJoinedChannel;
        public event UserChannelEventHandler UserPartedChannel;
        public event UserChangedNickNameHandler UserChangedNickName;
        public event EndOfChannelListHandler EndOfChannelList;
        public event UserReceivedHandler UserReceived;
        public event UsersReceivedHandler UsersReceived;
        public event EndOfUserListHandler EndOfUserList;
        public event ChannelReceivedNewMessageHandler ChannelReceivedNewMessage;
        public event UniqueIdReceivedHandler UniqueIdReceived;
        public event UserReceivedNewMessageHandler UserReceivedNewMessage;
        public event GeneralErrorHandler GeneralError;
        public event CurrentUserCountHandler CurrentLocalUserCount;
        public event CurrentUserCountHandler CurrentGlobalUserCount;
        public event HighestConnectionCountHandler HighestConnectionCount;
        public event NoSuchNickErrorHandler NoSuchNickError;
        public event UnknownCommandErrorHandler UnknownCommandError;
        public event NotEnoughParametersErrorHandler NotEnoughParametersError;
        public event PasswordIncorrectErrorHandler PasswordIncorrectError;

        Dictionary<string, IrcCommandHandler> commandHandlerMap;
        GalsaNiaServerConnection serverConnection;

        public bool debugLogging = false;


        string localNickname;

        // ______________________________      PUBLIC FUNCTIONS      ______________________________

        public GalsaNiaIrcProtocol(GalsaNiaServerConnection serverConnection)
        {
            this.serverConnection = serverConnection; // Wire up referenced server connection

            // Every line from the server is parsed through this subscription. The handler map is
            // filled in right after it.
            this.serverConnection.MessageReceived += new MessageReceivedHandler(HandleMessageReceived);

            InitializeCommandHandlerMap();
        }




        private void InitializeCommandHandlerMap()
        {
            // Each numeric or command has exactly one handler. Add throws if a key is registered
            // twice. Keys that are not present are ignored by ParseMessage.
            commandHandlerMap = new Dictionary<string, IrcCommandHandler>();
            commandHandlerMap.Add(COMMAND_PING, HandlePingCommand);
            commandHandlerMap.Add(COMMAND_NICK, HandleNickCommand);
            commandHandlerMap.Add(COMMAND_JOIN, HandleJoinCommand);
            commandHandlerMap.Add(COMMAND_PART, HandlePartCommand);
            commandHandlerMap.Add(COMMAND_PRIVATE_MESSAGE, HandlePrivateMessageCommand);
            commandHandlerMap.Add(COMMAND_NOTICE, HandleNoticeCommand);
            commandHandlerMap.Add(COMMAND_QUIT, HandleQuitCommand);
            commandHandlerMap.Add(COMMAND_ERROR, HandleErrorCommand);

            commandHandlerMap.Add(REPLY_WELCOME, HandleWelcomeReply); // RFC 2812 5.1: Connection Registration
            commandHandlerMap.Add(REPLY_YOURHOST, HandleServerMessage); // RFC 2812 5.1: Connection Registration
            commandHandlerMap.Add(REPLY_CREATED, HandleServerMessage); // RFC 2812 5.1: Connection Registration
            commandHandlerMap.Add(REPLY_MYINFO, HandleParameterList); // ServerName[parameters[1]] version[parameters[2]] available user modes[parameters[3]] available channel modes[parameters[4]]
            commandHandlerMap.Add(REPLY_BOUNCE, HandleParameterList);
            commandHandlerMap.Add(REPLY_UNIQUE_ID, HandleUniqueIdReply);

            commandHandlerMap.Add(REPLY_CURRENT_LOCAL_USERS, HandleCurrentLocalUsersReply);
            commandHandlerMap.Add(REPLY_CURRENT_GLOBAL_USERS, HandleCurrentGlobalUsersReply);
            commandHandlerMap.Add(REPLY_HIGHEST_CONNECTION_COUNT, HandleHighestConnectionCountReply);

            commandHandlerMap.Add(REPLY_LIST_START, HandleListStartReply);
            commandHandlerMap.Add(REPLY_LIST_USERCLIENTS, HandleServerMessage);
            commandHandlerMap.Add(REPLY_LIST_USERCHANNELS, HandleServerMessage);
            commandHandlerMap.Add(REPLY_LIST_USERME, HandleServerMessage);
            commandHandlerMap.Add(REPLY_LIST, HandleListReply); // RFC 2812: 3.2.16  List message
            commandHandlerMap.Add(REPLY_LISTEND, HandleListEndReply); // RFC 2812 3.2.16  List message: RPL_LISTEND

            commandHandlerMap.Add(REPLY_NAME_REPLY, HandleNameReply); // RFC1452 3.2.17 Names message
            commandHandlerMap.Add(REPLY_END_OF_NAMES, HandleNameListEndReply); // RFC1452 3.2.17

            // Errors
            commandHandlerMap.Add(ERROR_NO_SUCH_NICK, HandleErrorNoSuchNick); // ( RFC 2812 5.1 Connection Registration: ERR_NOSUCHNICK)

            commandHandlerMap.Add(ERROR_NO_MOTD, HandleServerMessage); // ":MOTD File is missing" (RFC 2812 5.1 Connection Registration: ERR_NOMOTD)
            commandHandlerMap.Add(ERROR_UNKNOWN_COMMAND, HandleErrorUnknownCommand); // (RFC 2812 5.1 Connection Registration: ERR_UNKNOWNCOMMAND)
            commandHandlerMap.Add(ERROR_NOT_ENOUGH_PARAMETERS, HandleErrorNotEnoughParameters); //  "<command> :Not enough parameters" (RFC 2812 5.1 Connection Registration)
            commandHandlerMap.Add(ERROR_PASSWORD_INCORRECT, HandleErrorPasswordIncorrect);
        }

        public void Pass(string password)
        {
            SendIRCMessage(COMMAND_PASSWORD, password);
        }

        public void Nick(string nickName)
        {
            localNickname = nickName;
            SendIRCMessage(COMMAND_NICK, nickName);
        }
        public void User(string userName, string host, string server, string realName)
        {
            // The real name is sent as the trailing ":" parameter, which lets it contain spaces.
            SendIRCMessage(COMMAND_USER, userName, host, server, ":" + realName);
        }

        public void Pong(string token)
        {
            SendIRCMessage(COMMAND_PONG, token);
        }

        public void List()
        {
            SendIRCMessage(COMMAND_LIST);
        }

        public void Names(IrcChannel channel)
        {
            // The command and channel name go in as one string with no extra parameters. A null
            // channel throws.
            SendIRCMessage(COMMAND_NAMES + " " + channel.name);
        }

        public void Join(IrcChannel channel)
        {
            SendIRCMessage(COMMAND_JOIN + " " + channel.name);
        }

        public void Part(IrcChannel channel)
        {
            SendIRCMessage(COMMAND_PART + " " + channel.name);
        }


        public void SendPrivateMessage(string target, string message)
        {
            // Line breaks would end the IRC line and start a new command
            if (message != null)
            {
                // Replacing CR and LF with spaces keeps a message from closing the IRC line early,
                // since a second line would be sent as its own command.
                message = message.Replace('\r', ' ').Replace('\n', ' ');
            }

            // The line is built with the local nickname as prefix so that the ParseMessage
            // loop-back below routes it through HandlePrivateMessageCommand like a line from the
            // server. If Nick was never called, localNickname is null and the prefix is just ":".
            string rawMessage = PREFIX_INDICATOR + localNickname + " PRIVMSG " + target + " :" + message;

            SendIRCMessage(rawMessage);

            // To simulate server loop-back (Should be changed if PRIVMSG loop-back is available on the server)
            ParseMessage(rawMessage);

        }




        // ______________________________ OUTGOING MESSAGES ______________________________

        // The client is sending when executing public methods above

        private void SendIRCMessage(string command, params string[] parameters)
        {
            string userMessage = command;

            for (int p = 0; p < parameters.Length; p++)
            {
                userMessage += " " + parameters[p];
            }

            SendRawMessage(userMessage);
        }

        public void SendRawMessage(string message)
        {
            serverConnection.QueueMessage(message);
        }




        // ______________________________ INCOMING MESSAGES ______________________________

        // The server is sending when the client receives a message and calling HandleMessageReceived

        private void HandleMessageReceived(string message)
        {
            ParseMessage(message);
        }


        // ______________________________ MESSAGE PARSING ______________________________

        public void ParseMessage(string message)
        {
            // TrimEnd also strips trailing spaces, which can shorten a trailing parameter.
            string rawMessage = message.TrimEnd(); // removes any \r or \n at the end of the incoming message

            // Matches an optional ":prefix " followed by the command word at the very start of the
            // line. If nothing matches, prefixCommand is empty, command becomes empty, and no
            // handler runs.
            string prefixCommand = Regex.Match(rawMessage, @"^(:[\w\d\.\-@!~" + REGEX_SPECIAL + @"]+\s)?[\w" + REGEX_SPECIAL + @"]+").ToString();

            // Split the command string on the first space, if it was there.
            // Sometimes there is no prefix for local server messages.
            int spaceIndex = prefixCommand.IndexOf(' ');

            // The prefix keeps its leading ":". Handlers that need the bare nickname call
            // Substring(1) after splitting on '!'.
            string prefix = spaceIndex != -1 ? prefixCommand.Substring(0, spaceIndex) : null; // if this is null, there was no prefix
            string command = spaceIndex != -1 ? prefixCommand.Substring(spaceIndex + 1, prefixCommand.Length - spaceIndex - 1) : prefixCommand;

            // Parameter list is everything that comes after the command, if there is anything.
            // Parameters can be quoted with : to contain white-spaces.
            MatchCollection parameterMatches = Regex.Matches(rawMessage.Substring(Math.Min(prefixCommand.Length + 1, rawMessage.Length)), "(:.+)|(\\S+)");
            string[] parameters = new string[parameterMatches.Count];
            int i = 0;
            foreach (Match parameterMatch in parameterMatches)
            {
                parameters[i++] = parameterMatch.ToString();
            }


            // Call appropriate handler for the received command
            if (commandHandlerMap.ContainsKey(command))
            {

                IrcCommandHandler handler = commandHandlerMap[command];

                handler(prefix, parameters);
            }
            else
            { // no command handler found
                if (debugLogging)
                {
                    Debug.LogWarning("Can't find handler function for command " + command + " in map. No handler function registered.");
                }
            }
        }

        // ______________________________ HANDLERS ______________________________

        private void HandlePingCommand(string prefix, string[] parameters)
        {
            // PING must carry exactly one token, because that token is echoed back unchanged in
            // PONG. With any other count, nothing is answered.
            if (parameters.Length != 1)
            {
                if (debugLogging) { Debug.LogError("Invalid call of PONG command, expected 1 parameter, got " + parameters.Length + "."); }
                return;
            }

            Pong(parameters[0]); // PING and PONG both take one parameter, therefor can be sent the same way
            if (DisplayMessage != null)
            {
                DisplayMessage("Ping received and answered.");
            }
        }


        // ":<user> NICK <newName>"
        private void HandleNickCommand(string prefix, string[] parameters)
        {
            // We don't care about domain or nickname user had before
            string sender = prefix.Split('!')[0].Substring(1);
            string newNickName = parameters[0];

            // Notify user
            if (UserChangedNickName != null)
            {
                UserChangedNickName(sender, newNickName);
            }
        }

        private void HandleJoinCommand(string prefix, string[] parameters)
        {
            // We don't care about domain
            string member = prefix.Split('!')[0].Substring(1);
            // A leading ":" is stripped, if present (":#lobby" gives "#lobby").
            // PART below passes its channel through unchanged.
            string channel = parameters[0].StartsWith(":") ? parameters[0].Substring(1) : parameters[0];

            // Notify user
            if (UserJoinedChannel != null)
            {
                UserJoinedChannel(channel, member); 
            }
        }

        private void HandlePartCommand(string prefix, string[] parameters)
        {
            // We don't care about domain
            string member = prefix.Split('!')[0].Substring(1);
            string channel = parameters[0];

            // Notify user
            if (UserPartedChannel != null)
            {
                UserPartedChannel(channel, member);
            }
        }

        // Welcome message received
        // Command 001 - must be left untouched
        private void HandleWelcomeReply(string prefix, string[] parameters)
        {
            if (WelcomeReceived != null)
            {
                WelcomeReceived();
            }
            HandleServerMessage(prefix, parameters);
        }

        // List command start, indicating lists response will come soon
        // Command 321 - maybe no need to add to event handler

        private void HandleListStartReply(string prefix, string[] parameters)
        {
        }

        private void HandleServerMessage(string prefix, string[] parameters)
        {
            // parameters[0] is our own nickname and parameters[1] is the ":"-led text, so the text
            // is shown with its colon. A reply with fewer than two parameters throws.
            string serverMessage = parameters[1];
            serverMessage += '\n';

            if (DisplayMessage != null)
            {
                DisplayMessage(serverMessage);
            }
        }

        // Unknown command messages
        private void HandleErrorUnknownCommand(string prefix, string[] parameters)
        {
            string clientNickname = parameters[0];
            string unknownCommand = parameters[1];
            string unknownCommandInfo = parameters[2];

            if (UnknownCommandError != null)
            {
                UnknownCommandError(unknownCommand, unknownCommandInfo);
            }
        }

        private void HandleErrorNotEnoughParameters(string prefix, string[] parameters)
        {
            string clientNickname = parameters[0];
            string targetCommand = parameters[1];
            string error = parameters[2];

            if (NotEnoughParametersError != null)
            {
                NotEnoughParametersError(targetCommand, error);
            }
        }

        // Command 401
        private void HandleErrorNoSuchNick(string prefix, string[] parameters)
        {
            string targetNickname = parameters[1];

            // ERR_NOSUCHNICK also comes back for channel names. Only targets that are not
            // channels, that is ones without a leading "#", raise NoSuchNickError.
            if (!targetNickname.StartsWith("#"))
            {
                if (NoSuchNickError != null)
                {
                    NoSuchNickError(targetNickname);
                }
            }
        }

        // Command 004 and 005
        private void HandleParameterList(string prefix, string[] parameters)
        {
            string parameterList = "";
            // Starts at 1 to skip our own nickname. Each parameter is followed by a space, and the
            // list ends with a newline.
            for (int p = 1; p < parameters.Length; p++)
            {
                parameterList += parameters[p] + " ";
            }
            parameterList += "\n";

            if (DisplayMessage != null)
            {
                DisplayMessage(parameterList);
            }
        }

        // Command 322
        private void HandleListReply(string prefix, string[] parameters)
        {
            IrcChannel channel = new IrcChannel(this);
            channel.name = parameters[1];
            // RPL_LIST is "<nick> <channel> <count> :<topic>", so parameters[2] is the user count.
            // visible is true only when exactly one user is reported.
            channel.visible = parameters[2] == "1";
            channel.topic = parameters[3];
            if (debugLogging)
            {
                Debug.Log("Received channel with name " + channel.name + " and topic " + channel.topic + ". " + (channel.visible ? "Channel is visible." : "Channel is not visible."));
            }





            // Notify user
            if (ChannelReceived != null)
            {
                ChannelReceived(channel);
            }
        }

        // Command 323
        private void HandleListEndReply(string prefix, string[] parameters)
        {
            if (EndOfChannelList != null)
            {
                EndOfChannelList();
            }
        }

        // Command 353
        private void HandleNameReply(string prefix, string[] parameters)
        {
            IrcUser user = new IrcUser();
            string channelName = parameters[2];

            // For ":@alice bob", the split gives ["", "@alice", "bob"]. The leading empty entry
            // comes from the colon and is included in userList.
            string[] members = Regex.Split(parameters[3], @"[\s:]"); // Splitting the parameter at white-spaces and colons
            // Only the last name in the reply is sent as the single UserReceived user, and it
            // still carries any "@" mark.
            string nickname = members[members.Length - 1];

            user.name = nickname;

            IrcUser[] userList = new IrcUser[members.Length];
            for (int m = 0; m < members.Length; m++)
            {
                userList[m] = new IrcUser() { name = members[m].Replace("@", "")}; // Channel operators reported as name "@nickname"
            }

            // Notify user
            if (UserReceived != null)
            {
                UserReceived(channelName, user);
            }
            if (UsersReceived != null)
            {
                UsersReceived(channelName, userList);
            }

        }



        // Command 250
        // Statistics generated with V6/V7 module
        private void HandleHighestConnectionCountReply(string prefix, string[] parameters)
        {
            string result = parameters[1];

            // Splits the text on whitespace together with any following "(" characters, so that
            // token 3 and token 6 are read as the two numbers. Any other wording makes Int32.Parse
            // throw or read the wrong field.
            string[] split = Regex.Split(result, @"\s+\(*");

            int highest = Int32.Parse(split[3]);
            int total = Int32.Parse(split[6]);

            if (HighestConnectionCount != null)
            {
                HighestConnectionCount(highest, total);
            }
        }

        // Command 266
        private void HandleCurrentGlobalUsersReply(string prefix, string[] parameters)
        {
            string result = parameters[1];

            // Assumes wording like "Current global users 12 max 40", which splits to index 3 = 12
            // and index 5 = 40. Text in any other shape throws.
            string[] split = Regex.Split(result, @"\s+");

            int current = Int32.Parse(split[3]);
            int max = Int32.Parse(split[5]);

            if (CurrentGlobalUserCount != null)
            {
                CurrentGlobalUserCount(current, max);
            }
        }

        // Command 265
        private void HandleCurrentLocalUsersReply(string prefix, string[] parameters)
        {
            string result = parameters[1];

            // Same fixed-position parsing as the 266 reply: index 3 is the current count and index
            // 5 is the maximum.
            string[] split = Regex.Split(result, @"\s+");

            int current = Int32.Parse(split[3]);
            int max = Int32.Parse(split[5]);

            if (CurrentLocalUserCount != null)
            {
                CurrentLocalUserCount(current, max);
            }
        }

        // Command 366
        private void HandleNameListEndReply(string prefix, string[] parameters)
        {
            if (EndOfUserList != null)
            {
                EndOfUserList(parameters[1]);
            }
        }

        // Command PRIVMSG
        private void HandlePrivateMessageCommand(string prefix, string[] parameters)
        {
            // We don't care about domain
            string sender = prefix != null ? prefix.Split('!')[0].Substring(1) : "";
            string target = parameters[0];
            // Drops the ":" that the parameter regex keeps at the front of the trailing text.
            string contents = parameters[1].Substring(1);

            // target[0] throws on an empty target. Channel messages fall through to
            // UserReceivedNewMessage when no channel handler is subscribed.
            if (target[0] == '#' && ChannelReceivedNewMessage != null) // Means this was a message to joined channel
            {
                // Notify user
                ChannelReceivedNewMessage(target, sender, contents);
            }
            else
            {
                // Notify user
                if (UserReceivedNewMessage != null)
                {
                    UserReceivedNewMessage(target, sender, contents);
                }
            }

        }

        // Command 042
        private void HandleUniqueIdReply(string prefix, string[] parameters)
        {
            string nickname = parameters[0];
            string uniqueId = parameters[1];
            string info = parameters[2];

            if (UniqueIdReceived != null)
            {
                UniqueIdReceived(uniqueId);
            }
        }

        // ":<user> Quit :<quit message>"
        private void HandleQuitCommand(string prefix, string[] parameters)
        {
            // We don't care about domain
            string member = prefix != null ? prefix.Split('!')[0].Substring(1) : "";
            // The quit text keeps its leading ":" inside the parentheses.
            string quitMessage = parameters[0];

            if (DisplayMessage != null)
            {
                DisplayMessage(member + " has quit. (" + quitMessage + ")");
            }
        }

        // ":<user> NOTICE <nickname> :<message>"
        private void HandleNoticeCommand(string prefix, string[] parameters)
        {
            // We don't care about domain
            string sender = prefix != null ? prefix.Split('!')[0].Substring(1) : "";
            string receiver = parameters[0];
            // The notice text keeps its leading ":", unlike the PRIVMSG contents.
            string contents = parameters[1];

            // Notify user
            if (NotificationReceived != null)
            {
                NotificationReceived(sender, receiver, contents);
            }

        }

        // ":Password Incorrect"
        private void HandleErrorPasswordIncorrect(string prefix, string[] parameters)
        {
            // Notify user
            if (PasswordIncorrectError != null)
            {
                PasswordIncorrectError();
            }
        }

        // ":<user> Error :<error message>"
        private void HandleErrorCommand(string prefix, string[] parameters)
        {
            // This is logged even when debugLogging is off.
            Debug.LogError("Error: " + parameters[0]);

            // Stop connection from continuing if there is an error
            if (serverConnection != null)
            {
                // Close runs before GeneralError is raised, so subscribers see the connection
                // already closed.
                serverConnection.Close();
            }

            // Notify user
            if (GeneralError != null)
            {
                GeneralError(parameters[0]);
            }
        }
    }
}
