/*
 * Client for the game's remote JSON-RPC methods. The constructor creates one AsyncCall per method,
 * bound to the method's name and the service url. Each public method wraps its arguments in the
 * matching request object and hands it to BaseService.CallJsonRpc together with that call object.
 * Responses are typed by the AsyncCall fields, which stay public so callers can reach them. A
 * method can only be used after the constructor has filled its field.
 */
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Messaging;
using UnityEngine;
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices
{
	public class GameService : BaseService
	{
		/// <summary>
		/// Each field's type parameter fixes the response type its method returns. The string given
		/// in the constructor must match the server's method name.
		/// </summary>
		public AsyncCall<CreateGameResponse> createGame;
		public AsyncCall<CreateOpenGameResponse> createOpenGame;
		public AsyncCall<GetGamesResponse> getGames;
		public AsyncCall<JoinGameResponse> joinGame;
		public AsyncCall<EnterGameResponse> enterGame;
		public AsyncCall<LeaveGameResponse> leaveGame;
		public AsyncCall<LogOrdersResponse> logOrders;
		public AsyncCall<EndTurnResponse> endTurn;
		public AsyncCall<GetOrdersResponse> getOrders;
		public AsyncCall<GetTurnsResponse> getTurns;
		public AsyncCall<UpdateCurrentSavegameResponse> updateCurrentSavegame;
		public AsyncCall<AbortGameResponse> abortGame;
		public AsyncCall<EndGameResponse> endGame;
		public AsyncCall<SetIngameMessageResponse> setIngameMessage;
		public AsyncCall<GetPlayersResponse> getPlayers;

		/// <summary>
		/// The queue and url go to BaseService. The url is also given to every AsyncCall so each
		/// knows its endpoint.
		/// </summary>
		public GameService(JsonRpcMessageQueue queue, string url)
			: base(queue, url)
		{
			createGame = new AsyncCall<CreateGameResponse>("createGame", url);
			createOpenGame = new AsyncCall<CreateOpenGameResponse>("createOpenGame", url);
			getGames = new AsyncCall<GetGamesResponse>("getGames", url);
			joinGame = new AsyncCall<JoinGameResponse>("joinGame", url);
			enterGame = new AsyncCall<EnterGameResponse>("enterGame", url);
			leaveGame = new AsyncCall<LeaveGameResponse>("leaveGame", url);
			logOrders = new AsyncCall<LogOrdersResponse>("logOrders", url);
			endTurn = new AsyncCall<EndTurnResponse>("endTurn", url);
			getOrders = new AsyncCall<GetOrdersResponse>("getOrders", url);
			getTurns = new AsyncCall<GetTurnsResponse>("getTurns", url);
			abortGame = new AsyncCall<AbortGameResponse>("abortGame", url);
			endGame = new AsyncCall<EndGameResponse>("endGame", url);
			updateCurrentSavegame = new AsyncCall<UpdateCurrentSavegameResponse>("updateCurrentSavegame", url);
			setIngameMessage = new AsyncCall<SetIngameMessageResponse>("setIngameMessage", url);
			getPlayers = new AsyncCall<GetPlayersResponse>("getPlayers", url);
		}

		public void CreateGame(string name, Guid mapGuid, string mapData, OnlineGamePlayer[] players, int maxResponseTime)
		{
			// The map Guid travels as its default ToString form, 32 hex digits in hyphen-separated
			// groups. The other arguments are copied into the request unchanged.
			CallJsonRpc(createGame, new CreateGameRequest() { name = name, mapData = mapData, mapGuid = mapGuid.ToString(), players = players, maxResponseTime = maxResponseTime });
		}

		/// <summary>
		/// Builds the same fields as CreateGame but sends them to the createOpenGame method.
		/// </summary>
		public void CreateOpenGame(string name, Guid mapGuid, string mapData, OnlineGamePlayer[] players, int maxResponseTime)
		{
			CallJsonRpc(createOpenGame, new CreateOpenGameRequest() { name = name, mapData = mapData, mapGuid = mapGuid.ToString(), players = players, maxResponseTime = maxResponseTime });
		}

		public void JoinGame(int gameId, int team)
		{
			CallJsonRpc(joinGame, new JoinGameRequest() { gameId = gameId, team = team });
		}

		public void GetGames()
		{
			// Sends a request object with no parameters set.
			CallJsonRpc(getGames, new GetGamesRequest());
		}

		public void EnterGame(int gameId)
		{
			CallJsonRpc(enterGame, new EnterGameRequest() { gameId = gameId });
		}

		public void LeaveGame(int gameId)
		{
			CallJsonRpc(leaveGame, new LeaveGameRequest() { gameId = gameId });
		}

		/// <summary>
		/// Returns the exact request it sent, so a caller can keep it and resend it later through
		/// the overload below.
		/// </summary>
		public LogOrdersRequest LogOrders(int turnId, bool closeTurn, int gameValue, OnlineGameOrder[] orders)
		{
			var request = new LogOrdersRequest() { turnId = turnId, orders = orders, closeTurn = closeTurn, gameValue = gameValue };
			LogOrders(request);
			return request;
		}

		/// <summary>
		/// Sends an already built request as is, without copying or checking it.
		/// </summary>
		public void LogOrders(LogOrdersRequest request)
		{
			CallJsonRpc(logOrders, request);
		}

		public void EndTurn(int turnId)
		{
			CallJsonRpc(endTurn, new EndTurnRequest() { turnId = turnId});
		}

		public void GetOrders(int turnId)
		{
			CallJsonRpc(getOrders, new GetOrdersRequest() { turnId = turnId });
		}

		public void GetTurns(int lastKnownTurnId)
		{
			// The argument goes into the request field named lastKnownTurn.
			CallJsonRpc(getTurns, new GetTurnsRequest() { lastKnownTurn = lastKnownTurnId });
		}

		public void UpdateCurrentSavegame(string data)
		{
			CallJsonRpc(updateCurrentSavegame, new UpdateCurrentSavegameRequest() { data = data });
		}

		public void AbortGame(int gameId)
		{
			CallJsonRpc(abortGame, new AbortGameRequest() { gameId = gameId });
		}

		public void EndGame(int gameId, int winnerId)
		{
			CallJsonRpc(endGame, new EndGameRequest() { gameId = gameId, winnerId = winnerId });
		}

		public void SetIngameMessage(int gameId, bool receiveMails, string message)
		{
			CallJsonRpc(setIngameMessage, new SetIngameMessageRequest() { gameId = gameId, receiveMails = receiveMails, message = message });
		}

		public void GetPlayers(int gameId)
		{
			CallJsonRpc(getPlayers, new GetPlayersRequest() { gameId = gameId });
		}
	}
}
