/*
 * Keeps a local game instance in step with a remote game service, one turn at a time. While the
 * local side acts (Sending), each dispatched order is stamped with the current turn, buffered, and
 * uploaded with LogOrders one turn per request. While a remote player acts (Receiving), Update
 * polls GetTurns and then GetOrders, and received orders are queued on the dispatcher only as a
 * gapless run of ids. The _sending flag keeps one upload, of orders or an autosave, in flight at a
 * time, and _lastKnownOrderId and _lastKnownTurnId record progress. Start must run before Update,
 * and Close detaches every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Chat;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Multiplayer
{
    public class OnlineGame
    {
        private Mission _mission;
        private MultiplayerGameManager _manager;
        private OrderDispatcher _dispatcher;
        private GameProcessor _processor;
        private OnlineGameDescriptor _gameDesc;

        private RemoteServices _web;
        private ResourceManager _resources;

        /// <summary>
        /// The turn that local orders are stamped with; it rises by one each time the current
        /// player changes.
        /// </summary>
        private int _currentTurnId;
        /// <summary>
        /// Local orders waiting for upload, oldest first; packOrders removes a turn's orders once
        /// they are packed.
        /// </summary>
        private List<Order> _unsentOrders;
        /// <summary>
        /// Highest turn id sent or received; GetTurns passes it to the service, and GetOrders asks
        /// for the turn after it.
        /// </summary>
        private int _lastKnownTurnId;
        /// <summary>
        /// Highest order id accepted so far, so the next expected id is one more.
        /// </summary>
        private int _lastKnownOrderId;
        /// <summary>
        /// True while a LogOrders or UpdateCurrentSavegame request awaits its reply; cleared by
        /// their completion and error handlers.
        /// </summary>
        private bool _sending;

        /// <summary>
        /// Time left until the next poll. It is zero at first, so Update does nothing until the
        /// first getTurns reply sets it.
        /// </summary>
        private float _pollCooldown;

        private Player _activePlayer;
        State _currentMode;

        // autosave
        private GameInstance _game;
        /// <summary>
        /// Latest packed savegame not yet uploaded; a newer autosave overwrites it, and null means
        /// nothing is pending.
        /// </summary>
        private string _autoSaveData = null;

        /// <summary>
        /// Sending: local orders are uploaded. Receiving: remote orders are polled for. Ended:
        /// terminal, since checkMode never leaves it.
        /// </summary>
        private enum State
        {
            Sending, Receiving, Ended
        }

        public OnlineGame(MultiplayerGameManager manager, GameInstance game, OnlineGameDescriptor gameDesc, RemoteServices web, ResourceManager resources)
        {
            this._gameDesc = gameDesc;

            this._manager = manager;
            this._dispatcher = game.OrderDispatcher;
            this._processor = game.Processor;
            this._mission = game.Mission;
            this._game = game;

            this._web = web;
            this._resources = resources;

            this._unsentOrders = new List<Order>();

            // The order id and the current turn id are provisional; Start overwrites them from the
            // dispatcher and the processor.
            this._lastKnownOrderId = -1;
            this._lastKnownTurnId = 0;
            this._currentTurnId = 1;
            this._sending = false;

            this._dispatcher.OnOrderDispatched += OnOrderDispatched;

            this._mission.MissionEnded += this.Mission_MissionEnded;

            this._web.GameService.logOrders.onComplete += logOrders_onComplete;
            this._web.GameService.logOrders.onError += logOrders_onError;
            this._web.GameService.getTurns.onComplete += getTurns_onComplete;
            this._web.GameService.getTurns.onError += onError;
            this._web.GameService.getOrders.onComplete += getOrders_onComplete;
            this._web.GameService.getOrders.onError += onError;
            this._web.GameService.endGame.onComplete += endGame_onComplete;
            this._web.GameService.endGame.onError += onError;
            this._web.GameService.abortGame.onComplete += abortGame_onComplete;
            this._web.GameService.abortGame.onError += onError;
            this._web.GameService.updateCurrentSavegame.onComplete += updateCurrentSavegame_onComplete;
            this._web.GameService.updateCurrentSavegame.onError += updateCurrentSavegame_onError;

            Logger.Log("Online Game " + this._gameDesc.gameId + " created");
        }

        public int getGameId()
        {
            return this._gameDesc.gameId;
        }

        public IEnumerable<OnlineGamePlayer> GetOnlineGamePlayers()
        {
            return this._gameDesc.players;
        }

        /// <summary>
        /// Returns the first player of that team, or null when no player has it.
        /// </summary>
        public OnlineGamePlayer GetOnlineGamePlayer(int team)
        {
            foreach (OnlineGamePlayer player in _gameDesc.players)
            {
                if (player.team == team)
                    return player;
            }

            return null;
        }

        public void Start()
        {
            // The dispatcher's next id minus one counts every order so far as known, so the next
            // received order must carry exactly NextOrderId: NextOrderId 12 gives 11, and a
            // received order 12 is queued.
            this._lastKnownOrderId = this._dispatcher.NextOrderId - 1;
            this._activePlayer = this._processor.CurrentPlayer;
            this._currentTurnId = this._processor.CurrentTurn;

            this._currentMode = State.Receiving;

            // For a game the service already reports as ended, the winner is the team of the last
            // player marked "won", or 0 if none is. The mode is set to Ended before EndMission, so
            // Mission_MissionEnded sends no EndGame for this end.
            if (this._gameDesc.state == "ended")
            {
                this._currentMode = State.Ended;
                int winner = 0;

                foreach(OnlineGamePlayer player in _gameDesc.players)
                {
                    if (player.state == "won")
                    {
                        winner = player.team;
                    }
                }

                _game.Mission.EndMission(new MissionSucceded(winner));
            }

            Logger.Log("last knownOrderId: " + this._lastKnownOrderId);
            Logger.Log("last knownTurnId: " + _lastKnownTurnId);
            // Polling starts here directly, because Update only polls after a reply has set the
            // cooldown.
            this.GetTurns();
        }

        private void GetTurns()
        {
            this._web.GameService.GetTurns(this._lastKnownTurnId);
        }

        public void Close()
        {
            // Without these removals, the dispatcher, mission and service events would keep
            // invoking this instance.
            this._dispatcher.OnOrderDispatched -= OnOrderDispatched;

            this._mission.MissionEnded -= this.Mission_MissionEnded;

            this._web.GameService.logOrders.onComplete -= logOrders_onComplete;
            this._web.GameService.logOrders.onError -= logOrders_onError;
            this._web.GameService.getTurns.onComplete -= getTurns_onComplete;
            this._web.GameService.getTurns.onError -= onError;
            this._web.GameService.getOrders.onComplete -= getOrders_onComplete;
            this._web.GameService.getOrders.onError -= onError;
            this._web.GameService.endGame.onComplete -= endGame_onComplete;
            this._web.GameService.endGame.onError -= onError;
            this._web.GameService.abortGame.onComplete -= abortGame_onComplete;
            this._web.GameService.abortGame.onError -= onError;
            this._web.GameService.updateCurrentSavegame.onComplete -= updateCurrentSavegame_onComplete;
            this._web.GameService.updateCurrentSavegame.onError -= updateCurrentSavegame_onError;

            Logger.Log("Online Game " + this._gameDesc.gameId + " closed");
        }

        void Mission_MissionEnded(object sender, MissionEndEventArgs e)
        {
            // Runs once, because the Ended guard skips repeated events. The reported player is the
            // last one whose team won, or 0 if none did.
            if (_currentMode != State.Ended)
            {
                _currentMode = State.Ended;

                int playerId = 0;

                foreach (OnlineGamePlayer player in _gameDesc.players)
                {                    
                    if (e.MissionEnd.IsTeamVictorious(player.team))
                    {
                        playerId = player.playerId;
                    }
                }

                this._web.GameService.EndGame(this._gameDesc.gameId, playerId);
            }
        }

        private void OnOrderDispatched(object sender, OrderEventArgs e)
        {
            Order order = e.Order;

            // In Sending mode, the local order raises _lastKnownOrderId so that received copies of
            // these ids are filtered out, and it takes the current turn id before the check below
            // can advance it.
            if (this._currentMode == State.Sending)
            {
                // local player is not the current possesor of free will
                // so he can't harm the turn and order integrity
                if (this._lastKnownOrderId < order.Id)
                {
                    this._lastKnownOrderId = order.Id;
                }

                order.TurnId = this._currentTurnId;
            }

            // A change of current player ends a turn. The order that caused it keeps the old turn
            // id, so SendPendingOrders sees that turn as behind: stamped 4, the counter becomes 5,
            // and LogOrders goes out for turn 4 with closeTurn true. An autosave is taken only if
            // no queued orders remain.
            if (this._activePlayer != this._processor.CurrentPlayer)
            {
                this._activePlayer = this._processor.CurrentPlayer;
                this._currentTurnId += 1;

                if (this._dispatcher.IsEmpty) // that player was the last on in his turn, save
                {
                    this.autoSave();
                }
            }

            // only send our orders
            if (this._currentMode == State.Sending)
            {
                this._unsentOrders.Add(order);
                this.SendPendingOrders();
            }

            // Rechecks the mode after every order, so control moves between Receiving and Sending
            // once the dispatcher has drained.
            checkMode();
        }

        private void autoSave()
        {
            // get serializer
            IGraphSerializer serializer = _resources.GetSerializer("battleworldsdata");
            // The whole game state is saved under a "savegame" node and kept base64-packed until
            // SendPendingOrders finds no orders left to upload.
            IGraphSerializer savegameNode = serializer.CreateChildNode("savegame");
            _game.SaveGamestate(savegameNode);
            _autoSaveData = ResourceManager.PackBase64(serializer);
        }

        private void SendPendingOrders()
        {
            // Only one request goes out at a time; the completion handlers call back here to send
            // what is left.
            if (this._sending)
            {
                return;
            }

            if (this._unsentOrders.Count > 0)
            {
                // One turn is sent per request, the turn of the oldest buffered order, and orders
                // of later turns stay buffered for the next call. closeTurn is true once
                // _currentTurnId has moved past that turn.
                int legalTurnId = this._unsentOrders[0].TurnId;

                OnlineGameOrder[] serializedOrders = packOrders(this._unsentOrders, legalTurnId);

                if (this._lastKnownTurnId < legalTurnId)
                {
                    this._lastKnownTurnId = legalTurnId;
                }

                this.SendOrders(serializedOrders, legalTurnId, legalTurnId < this._currentTurnId);
            }
            else if (this._autoSaveData != null)
            {
                string autoSaveData = this._autoSaveData;
                this._autoSaveData = null;
                this._sending = true;
                this._web.GameService.UpdateCurrentSavegame(autoSaveData);
            }
        }

        private OnlineGameOrder[] packOrders(List<Order> orders, int legalTurnId)
        {

            // Serializes each order of legalTurnId into its own XML document rooted at "order",
            // then removes those orders from the list passed in; orders of other turns stay in it.
            List<OnlineGameOrder> completeOrders = new List<OnlineGameOrder>();
            int orderCounter = 0;

            foreach (Order order in orders)
            {
                if (legalTurnId == order.TurnId)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlElement orderNode = xmlDoc.CreateElement("order");
                    xmlDoc.AppendChild(orderNode);

                    IGraphSerializer serializer = new XmlHelper(orderNode);
                    OrderFactory.SerializeOrder(order, serializer);

                    string packedOrder = serializer.GetAsString();

                    OnlineGameOrder onlineGameOrder = new OnlineGameOrder();
                    onlineGameOrder.orderId = order.Id;
                    onlineGameOrder.orderData = packedOrder;
                    completeOrders.Add(onlineGameOrder);
                }
                orderCounter++;
            }

            orders.RemoveAll(o => o.TurnId == legalTurnId);

            return completeOrders.ToArray();
        }

        private void SendOrders(OnlineGameOrder[] orders, int turnId, bool closeTurn)
        {
            // Set before the call, so later SendPendingOrders calls return early until this
            // request answers.
            this._sending = true;
            this._web.GameService.LogOrders(turnId, closeTurn, _manager.GetCurrentGameValue(), orders);
        }

        private void logOrders_onComplete(LogOrdersResponse response)
        {
            Logger.Log("Logging orders complete!");

            // Clearing the flag and calling again drains the remaining turns and then any pending
            // autosave.
            this._sending = false;
            this.SendPendingOrders();
        }

        private void logOrders_onError(JsonRpcError response)
        {
            // The flag is cleared so that later uploads are not blocked.
            this._sending = false;
            this.onError(response);
            Logger.Log("Logging orders failed.");
        }

        internal void Update(float dtime)
        {
            // Polls only while Receiving. Only a getTurns reply resets the cooldown, so once it
            // reaches zero it stays there, and no second poll starts before the current one
            // answers.
            if (this._currentMode == State.Receiving && _pollCooldown > 0)
            {
                _pollCooldown -= dtime;

                if (_pollCooldown <= 0)
                {
                    GetTurns();
                }
            }
        }

        private void getTurns_onComplete(GetTurnsResponse response)
        {
            // Enforces a floor of 3 between polls: a reply of 1 gives 3, and a reply of 10 gives
            // 10.
            _pollCooldown = Math.Max(3, response.pollCooldown);
            List<Order> turnOrders = new List<Order>();

            OnlineGameTurn[] turns = response.turns;
            // Local copy of the id before this batch; orders above it are new, and the field
            // itself ends at the last id queued without a gap.
            int lastKnownOrderId = this._lastKnownOrderId;

            foreach (OnlineGameTurn turn in turns)
            {
                string packedTurnData = turn.turnData;

                // Each turn's data is XML with an "orders" root and one "order" child per order;
                // only ids above the known id are kept.
                IGraphSerializer turnSerializer = _resources.GetSerializerFromXml(packedTurnData, "orders");
                foreach (IGraphSerializer orderSerializer in turnSerializer.GetChildNodes("order"))
                {
                    Order order = OrderFactory.DeserializeOrder(orderSerializer);

                    if (order.Id > lastKnownOrderId)
                    {
                        turnOrders.Add(order);
                    }
                }

                // Tracks the highest turn id seen, so the GetOrders call below asks for the turn
                // after it.
                if (turn.turnId > this._lastKnownTurnId)
                {
                    this._lastKnownTurnId = turn.turnId;
                }
            }

            foreach (Order order in turnOrders.OrderBy(order => order.Id))
            {
                // Only a gapless run is queued: with last id 7 and received 8, 9, 11, orders 8 and
                // 9 are queued and 11 is logged and dropped. The field ends at 9, so 10 and 11 are
                // fetched again.
                if (lastKnownOrderId + 1 == order.Id)
                {
                    lastKnownOrderId = order.Id;
                    _dispatcher.Queue(order);
                }
                else
                {
                    // A repeated id fails the check the second time, because lastKnownOrderId
                    // already equals it: two orders with id 8 queue one and log "8 where 9
                    // expected".
                    Logger.Log(string.Format("Wrong order id: {0} where {1} expected", order.Id, lastKnownOrderId + 1), LogLevel.Warning);
                }
            }

            this._lastKnownOrderId = lastKnownOrderId;

            // Each poll cycle runs GetTurns and then GetOrders, and GetOrders continues from the
            // ids this reply left.
            this.getOrders();
        }

        private void getOrders()
        {
            this._web.GameService.GetOrders(_lastKnownTurnId + 1);
        }

        private void getOrders_onComplete(GetOrdersResponse response)
        {
            // Applies the same filter and gapless rule as getTurns_onComplete to single orders,
            // each an XML document rooted at "order".
            List<Order> orders = new List<Order>();
            OnlineGameOrder[] orderChunks = response.orders;

            int lastKnownOrderId = this._lastKnownOrderId;

            foreach (OnlineGameOrder orderChunk in orderChunks)
            {
                string packedOrderData = orderChunk.orderData;
                IGraphSerializer orderDataSerializer = _resources.GetSerializerFromXml(packedOrderData, "order");

                Order order = OrderFactory.DeserializeOrder(orderDataSerializer);

                if (order.Id > lastKnownOrderId)
                {
                    orders.Add(order);
                }
            }

            foreach (Order order in orders.OrderBy(order => order.Id))
            {
                if (lastKnownOrderId + 1 == order.Id)
                {
                    lastKnownOrderId = order.Id;
                    _dispatcher.Queue(order);
                }
                else
                {                    
                    Logger.Log(string.Format("Wrong order id: {0} where {1} expected", order.Id, lastKnownOrderId+1), LogLevel.Warning);
                }
            }

            this._lastKnownOrderId = lastKnownOrderId;

            // May switch to Sending when the dispatcher is empty; otherwise OnOrderDispatched
            // rechecks after later orders.
            this.checkMode();
        }

        private void checkMode()
        {
            if (this._currentMode != State.Ended && this._dispatcher.IsEmpty)
            {
                // Any player type other than Remote counts as local and gets Sending.
                this._currentMode = (this._processor.CurrentPlayer.PlayerType == PlayerType.Remote) ? State.Receiving : State.Sending;
            }
        }

        private void abortGame_onComplete(AbortGameResponse response)
        {
            
        }

        private void endGame_onComplete(EndGameResponse response)
        {
            
        }

        private void updateCurrentSavegame_onComplete(UpdateCurrentSavegameResponse response)
        {
            // Same continuation as logOrders_onComplete: clear the flag, then send anything
            // buffered in the meantime.
            this._sending = false;
            this.SendPendingOrders();
        }

        private void updateCurrentSavegame_onError(JsonRpcError error)
        {
            // Also cleared on failure, or every later upload would return early; the failed
            // savegame is not kept for a retry.
            this._sending = false;
            this.onError(error);
        }

        private void onError(JsonRpcError error)
        {
            // Errors from every service call end here: they are logged, and then the message is
            // passed to the manager.
            Logger.Log(error);
            this._manager.OnOnlineGameError(error.message);
        }

        internal void UpdatePlayerNames()
        {
            foreach (OnlineGamePlayer player in this._gameDesc.players)
            {
                // Copies names by team, looking up each listed team in the processor.
                this._processor.GetPlayer(player.team).Name = player.name;
            }
        }

        internal bool IsSending()
        {
            return this._sending;
        }
    }
}
