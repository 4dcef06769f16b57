/*
 * Keeps one chat channel's user list and a bounded message history in step with the protocol's
 * events. Join sends the join through the protocol and subscribes the handlers; Part sends the
 * part and unsubscribes them. Channel handlers ignore events for other channel names, trim nicks
 * and skip empty ones. They then update the list or the queue and raise UsersChanged or
 * MessagesChanged. Direct user messages are recorded whatever their target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Chat
{
	public class IrcChannel
	{
		public delegate void UsersChangedHandler(IrcChannel channel);
		public event UsersChangedHandler UsersChanged;
		public delegate void MessagesChangeHandler(IrcChannel channel);
		public event MessagesChangeHandler MessagesChanged;

		/// <summary>
		/// Must equal the channel name the protocol reports, since every channel handler filters by
		/// comparing against it.
		/// </summary>
		public string name;
		public bool visible;
		public string topic;
		private GalsaNiaIrcProtocol _protocol;
		
		public IrcChannel(GalsaNiaIrcProtocol protocol)
		{
			_protocol = protocol;
		}

		public IEnumerable<IrcUser> Users
		{
			get
			{
				return _users;
			}
		}

		public IEnumerable<ChatMessage> Messages
		{
			get
			{
				return _messages;
			}
		}
		
		public int NumberOfUsers
		{
			get
			{
				return _users.Count;
			}
		}

		private List<IrcUser> _users = new List<IrcUser>();
		private Queue<ChatMessage> _messages = new Queue<ChatMessage>();
		/// <summary>
		/// Once this is exceeded, messages are dropped from the oldest end: with 50, the 51st
		/// message evicts the first. A lowered value takes effect on the next message.
		/// </summary>
		public int messageBufferSize = 50;

		public void Join()
		{
			_protocol.Join(this);
			// Each Join call adds one subscription per handler and each Part call removes one, so
			// calling Join twice means each event is handled twice.
			_protocol.UsersReceived += _protocol_UsersReceived;
			_protocol.UserJoinedChannel += _protocol_UserJoinedChannel;
			_protocol.UserPartedChannel += _protocol_UserPartedChannel;
			_protocol.ChannelReceivedNewMessage += _protocol_ChannelReceivedNewMessage;
			_protocol.UserReceivedNewMessage += _protocol_UserReceivedNewMessage;
		}
		
		public void Part()
		{
			_protocol.Part(this);
			_protocol.UsersReceived -= _protocol_UsersReceived;
			_protocol.UserJoinedChannel -= _protocol_UserJoinedChannel;
			_protocol.UserPartedChannel -= _protocol_UserPartedChannel;
			_protocol.ChannelReceivedNewMessage -= _protocol_ChannelReceivedNewMessage;
			_protocol.UserReceivedNewMessage -= _protocol_UserReceivedNewMessage;
		}

		public void RefreshUserList()
		{
			_protocol.Names(this);
		}
		
		private void AddUser(string nick)
		{
			// The lookup is by name, so a nick already in the list is not added again, even though
			// a new IrcUser object would be created.
			IrcUser existing = _users.Find(u => u.name == nick);
			if (existing == null)
				AddUser(new IrcUser { name = nick});
		}
		
		private void AddUser(IrcUser user)
		{
			// UsersChanged is raised only when the list actually changes.
			if (!_users.Contains(user))
			{
				_users.Add(user);
				FireUsersChanged();
			}
		}

		private void RemoveUser(string nick)
		{
			IrcUser existing = _users.Find(u => u.name == nick);
			if (existing != null)
				RemoveUser(existing);
		}
		
		private void RemoveUser(IrcUser user)
		{
			if (_users.Contains(user))
			{
				_users.Remove(user);
				FireUsersChanged();
			}
		}
		
		private void FireUsersChanged()
		{
			if (UsersChanged != null)
				UsersChanged(this);
		}
		
		/// <summary>
		/// Replaces the whole list and raises UsersChanged even if the contents are the same.
		/// </summary>
		private void SetUsers(IrcUser[] users)
		{
			_users.Clear();
			_users.AddRange(users);
			FireUsersChanged();
		}

		private void AddMessage(string sender, string message, string target)
		{
			ChatMessage m = new ChatMessage(sender, message, target);
			_messages.Enqueue(m);
			// A loop rather than a single dequeue, so the queue shrinks fully after the buffer
			// size has been lowered by more than one.
			while (_messages.Count > messageBufferSize)
				_messages.Dequeue();
			FireMessagesChanged();
		}
		
		private void FireMessagesChanged()
		{
			if (MessagesChanged != null)
				MessagesChanged(this);
		}

		private void AddSystemMessage(string message)
		{
			AddMessage("System", message, "");
		}

		void _protocol_UsersReceived(string channelName, IrcUser[] users)
		{
			if (channelName != name)
				return;
			
			// Entries with null or empty names are dropped before the list is replaced.
			SetUsers(users.Where(user => !string.IsNullOrEmpty(user.name)).ToArray());
		}

		void _protocol_UserJoinedChannel(string channelName, string nick)
		{
			nick = nick.Trim();
			if (channelName != name || string.IsNullOrEmpty(nick))
				return;
			AddUser(nick);
		}

		private void _protocol_UserPartedChannel(string channelName, string nick)
		{
			nick = nick.Trim();
			if (channelName != name || string.IsNullOrEmpty(nick))
				return;
			RemoveUser(nick);
		}

		void _protocol_ChannelReceivedNewMessage(string channelName, string userName, string message)
		{
			if (channelName != name)
				return;
			AddMessage(userName, message, channelName);
		}

		/// <summary>
		/// There is no channel filter, so every joined channel records each direct message, with
		/// the message's target stored as its target.
		/// </summary>
		void _protocol_UserReceivedNewMessage(string target, string userName, string message)
		{
			AddMessage(userName, message, target);
		}
	}
}
