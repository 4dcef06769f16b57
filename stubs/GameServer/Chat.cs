// The stand-in's chat: line-based IRC over TCP, as much of it as the game's chat client speaks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public partial class StandInServer
    {
        private class ChatClient
        {
            public string Nick, UserName;
            public StreamWriter Writer;
            public readonly HashSet<string> Channels = new HashSet<string>();

            public string Mask
            {
                get { return Nick + "!" + UserName + "@127.0.0.1"; }
            }
        }

        private const string ChatHost = "chat.local";
        private readonly TcpListener _chat;
        private readonly List<ChatClient> _chatClients = new List<ChatClient>();

        public int ChatPort
        {
            get { return ((IPEndPoint)_chat.LocalEndpoint).Port; }
        }

        private void StartChat()
        {
            _chat.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var socket = _chat.AcceptTcpClient();
                        new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient socket)
        {
            var stream = socket.GetStream();
            var client = new ChatClient { Writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true } };
            var reader = new StreamReader(stream, Encoding.UTF8);
            lock (_chatClients)
                _chatClients.Add(client);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_chatClients)
                    {
                        try
                        {
                            Handle(client, line);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            string command = line.Split(' ')[0];
                            Send(client, ":" + ChatHost + " 461 " + client.Nick + " " + command + " :Not enough parameters");
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (_chatClients)
            {
                foreach (var channel in client.Channels)
                    ToChannel(channel, client, ":" + client.Mask + " QUIT :gone");
                _chatClients.Remove(client);
            }
            socket.Close();
        }

        private static void Send(ChatClient client, string line)
        {
            try
            {
                client.Writer.WriteLine(line);
            }
            catch (IOException)
            {
            }
        }

        private void ToChannel(string channel, ChatClient except, string line)
        {
            foreach (var member in _chatClients.Where(c => c != except && c.Channels.Contains(channel)))
                Send(member, line);
        }

        /// <summary>
        /// One command line: the words before a ":" are parameters, the rest is the trailing text.
        /// </summary>
        private void Handle(ChatClient client, string line)
        {
            // A client's own prefix is ignored: the server knows who sent the line.
            if (line.StartsWith(":") && line.Contains(' '))
                line = line.Substring(line.IndexOf(' ') + 1);
            int colon = line.IndexOf(" :", StringComparison.Ordinal);
            var words = (colon >= 0 ? line.Substring(0, colon) : line).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (colon >= 0)
                words.Add(line.Substring(colon + 2));
            if (words.Count == 0)
                return;
            string command = words[0].ToUpperInvariant();
            var args = words.Skip(1).ToArray();
            // Every command is handled even before NICK and USER have been sent, unlike IRC, which
            // answers 451 until the client is registered.
            switch (command)
            {
                case "PASS":
                    break;
                case "NICK":
                    // Any nick is accepted here, even one another client already uses, unlike IRC,
                    // which answers 433 for a nick in use.
                    client.Nick = args[0];
                    break;
                case "USER":
                    client.UserName = args[0];
                    Send(client, ":" + ChatHost + " 001 " + client.Nick + " :Welcome to the chat " + client.Mask);
                    break;
                case "PING":
                    Send(client, ":" + ChatHost + " PONG " + ChatHost + " :" + (args.Length > 0 ? args[0] : ""));
                    break;
                case "JOIN":
                    foreach (var channel in args[0].Split(','))
                    {
                        // Channel names are compared case-sensitively here, while IRC treats them
                        // as case-insensitive.
                        client.Channels.Add(channel);
                        string join = ":" + client.Mask + " JOIN :" + channel;
                        Send(client, join);
                        ToChannel(channel, client, join);
                        Names(client, channel);
                    }
                    break;
                case "NAMES":
                    Names(client, args[0]);
                    break;
                case "PART":
                    // Parting a channel the client is not in still echoes the PART here, unlike
                    // IRC, which answers 442.
                    foreach (var channel in args[0].Split(','))
                    {
                        string part = ":" + client.Mask + " PART " + channel;
                        Send(client, part);
                        ToChannel(channel, client, part);
                        client.Channels.Remove(channel);
                    }
                    break;
                case "LIST":
                    Send(client, ":" + ChatHost + " 321 " + client.Nick + " Channel :Users Name");
                    foreach (var channel in _chatClients.SelectMany(c => c.Channels).Distinct())
                        Send(client, ":" + ChatHost + " 322 " + client.Nick + " " + channel + " " + _chatClients.Count(c => c.Channels.Contains(channel)) + " :");
                    Send(client, ":" + ChatHost + " 323 " + client.Nick + " :End of LIST");
                    break;
                case "PRIVMSG":
                    string message = ":" + client.Mask + " PRIVMSG " + args[0] + " :" + args[1];
                    if (args[0].StartsWith("#"))
                        ToChannel(args[0], client, message);
                    else if (_chatClients.Any(c => c.Nick == args[0]))
                        Send(_chatClients.First(c => c.Nick == args[0]), message);
                    else
                        Send(client, ":" + ChatHost + " 401 " + client.Nick + " " + args[0] + " :No such nick/channel");
                    break;
                // QUIT only leaves the channels here and keeps the connection open, while an IRC
                // server closes the link after QUIT.
                case "QUIT":
                    foreach (var channel in client.Channels)
                        ToChannel(channel, client, ":" + client.Mask + " QUIT :" + (args.Length > 0 ? args[0] : ""));
                    client.Channels.Clear();
                    break;
                default:
                    Send(client, ":" + ChatHost + " 421 " + client.Nick + " " + command + " :Unknown command");
                    break;
            }
        }

        private void Names(ChatClient client, string channel)
        {
            var members = _chatClients.Where(c => c.Channels.Contains(channel)).Select(c => c.Nick);
            Send(client, ":" + ChatHost + " 353 " + client.Nick + " = " + channel + " :" + string.Join(" ", members));
            Send(client, ":" + ChatHost + " 366 " + client.Nick + " " + channel + " :End of NAMES list");
        }
    }
}
