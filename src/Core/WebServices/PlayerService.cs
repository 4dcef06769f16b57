/*
 * Client for player-related remote procedures: login, profiles, watchlists, private messages and
 * global messages. Each remote procedure has one public AsyncCall field, typed with its expected
 * response and bound to the service URL together with the name of the method. Each public method
 * forwards its arguments to CallJsonRpc through the matching field. Calls with several values
 * either pass them as ordered arguments or pack them into one request object with named members.
 */
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices
{
public class PlayerService : BaseService

{
	public AsyncCall<OnlineUser> login;
	public AsyncCall<OnlineUser> loginByToken;
	public AsyncCall<OnlineProfile> getProfile;
	public AsyncCall<OnlineProfile> getProfileByName;
	public AsyncCall<OnlineUser> updateProfile;
	public AsyncCall<SetWatchlistResponse> addUserToWatchlist;
	public AsyncCall<SetWatchlistResponse> removeUserFromWatchlist;
	public AsyncCall<GetWatchlistResponse> getWatchlist;
	public AsyncCall<GetMessagesResponse> getMessages;
	public AsyncCall<GetMessageResponse> getMessage;
	public AsyncCall<SendMessageResponse> sendMessage;
	public AsyncCall<SetDiscardedResponse> discardMessage;
	public AsyncCall<SetDeletedResponse> deleteMessage;

	public AsyncCall<GetGlobalMessagesResponse> getGlobalMessages;

	public PlayerService (JsonRpcMessageQueue queue, string url) : base(queue, url)
	{
		// The string is the remote method name sent to the server, so it must stay identical to
		// the server's name for that procedure.
		login = new AsyncCall<OnlineUser>("login", url);
		loginByToken = new AsyncCall<OnlineUser>("loginByToken", url);
		getProfile = new AsyncCall<OnlineProfile>("getProfile", url);
		getProfileByName = new AsyncCall<OnlineProfile>("getProfileByName", url);
		updateProfile = new AsyncCall<OnlineUser>("updateProfile", url);

		addUserToWatchlist = new AsyncCall<SetWatchlistResponse>("addUserToWatchlist", url);
		removeUserFromWatchlist = new AsyncCall<SetWatchlistResponse>("removeUserFromWatchlist", url);
		getWatchlist = new AsyncCall<GetWatchlistResponse>("getWatchlist", url);

		getMessages = new AsyncCall<GetMessagesResponse>("getMessages", url);
		getMessage = new AsyncCall<GetMessageResponse>("getMessage", url);
		sendMessage = new AsyncCall<SendMessageResponse>("sendMessage", url);
		discardMessage = new AsyncCall<SetDiscardedResponse>("discardMessage", url);
		deleteMessage = new AsyncCall<SetDeletedResponse>("deleteMessage", url);
		
		getGlobalMessages = new AsyncCall<GetGlobalMessagesResponse>("getGlobalMessages", url);
	}

	public void Login (string username, string password, string gameVersion)
	{
		// The arguments are sent positionally, in this order: user name, password, game version.
		CallJsonRpc (login, username, password, gameVersion);
	}
	
	public void LoginByToken (string username, string tokenhash, string gameVersion)
	{
		CallJsonRpc (loginByToken, username, tokenhash, gameVersion);
	}

	public void GetProfileByName (string username)
	{
		CallJsonRpc (getProfileByName, username);
	}

	public void GetProfile (int userId)
	{
		CallJsonRpc (getProfile, userId);
	}

	public void UpdateProfile (int userId, string avatar_id, string realname, string languages, string hometown)
	{
		// Profile fields go in one request object rather than as ordered arguments.
		var request = new UpdateProfileRequest () {
			userId = userId, avatar_id = avatar_id, realname =realname, languages = languages, hometown = hometown
		};

		CallJsonRpc (updateProfile, request);
	}

	public void GetWatchlist (int userId)
	{
		CallJsonRpc (getWatchlist, userId);
	}

	public void AddUserToWatchlist (int userId, string friendName)
	{
		CallJsonRpc (addUserToWatchlist, userId, friendName);
	}

	public void RemoveUserFromWatchlist (int userId, string friendName)
	{
		CallJsonRpc (removeUserFromWatchlist, userId, friendName);
	}

	public void GetMessages (int userId)
	{
		CallJsonRpc (getMessages, userId);
	}
	
	public void GetGlobalMessages (string version, string language)
	{
		// Version and language are sent as named members of one request object.
		var request = new GetGlobalMessagesRequest () {
			version = version, language = language
		};
		
		CallJsonRpc (getGlobalMessages, request);
	}

	public void GetMessage (int userId, int msgId)
	{
		CallJsonRpc (getMessage, userId, msgId);
	}

	public void SendMessage (int userId, string receiverName, string message, int lastMessage)
	{
		// The four values go in one named request object, unlike the other message calls, which
		// pass user and message ids as ordered arguments.
		var request = new SendMessageRequest () {
			userId = userId, receiverName = receiverName, message = message, lastMessage = lastMessage
		};

		CallJsonRpc (sendMessage, request);
	}

	public void DiscardMessage (int userId, int msgId)
	{
		CallJsonRpc (discardMessage, userId, msgId);
	}

	public void DeleteMessage (int userId, int msgId)
	{
		CallJsonRpc (deleteMessage, userId, msgId);
	}
}
}
