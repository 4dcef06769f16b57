/*
 * Delegate types for chat events, split by the existing comments into connection events and IRC
 * protocol events. Each only fixes the arguments a handler receives. The ones without parameters
 * signal only that the event happened.
 */
namespace GalsaNia.BW.Game.Core.Chat
{
    // The connection's events (GalsaNiaServerConnection).
    public delegate void MessageReceivedHandler(string message);
    /// <summary>
    /// ConnectedHandler, ConnectionFailedHandler and DisconnectedHandler share one empty signature,
    /// so one method can be converted to any of them. An instance of one type still cannot be
    /// passed where another is expected.
    /// </summary>
    public delegate void ConnectedHandler();
    public delegate void ConnectionFailedHandler();
    public delegate void DisconnectedHandler();

    // The IRC protocol's events (GalsaNiaIrcProtocol).
    public delegate void IrcCommandHandler(string prefix, string[] parameters);
    public delegate void DisplayMessageHandler(string message);
    public delegate void NotificationReceivedHandler(string sender, string receiver, string message);
    public delegate void WelcomeReceivedHandler();
    public delegate void ChannelReceivedHandler(IrcChannel channel);
    public delegate void UserChannelEventHandler(string channelName, string nick);
    public delegate void UserChangedNickNameHandler(string oldNick, string newNick);
    public delegate void EndOfChannelListHandler();
    public delegate void UserReceivedHandler(string channelName, IrcUser user);
    /// <summary>
    /// UsersReceivedHandler hands over a batch of users for one channel as an array, where
    /// UserReceivedHandler hands over a single user.
    /// </summary>
    public delegate void UsersReceivedHandler(string channelName, IrcUser[] users);
    public delegate void EndOfUserListHandler(string channelName);
    public delegate void ChannelReceivedNewMessageHandler(string channel, string sender, string message);
    public delegate void UserReceivedNewMessageHandler(string target, string sender, string message);
    public delegate void UniqueIdReceivedHandler(string id);
    public delegate void GeneralErrorHandler(string error);
    public delegate void CurrentUserCountHandler(int current, int max);
    public delegate void HighestConnectionCountHandler(int highest, int total);
    public delegate void NoSuchNickErrorHandler(string nick);
    public delegate void UnknownCommandErrorHandler(string command, string info);
    public delegate void NotEnoughParametersErrorHandler(string command, string error);
    public delegate void PasswordIncorrectErrorHandler();
}
