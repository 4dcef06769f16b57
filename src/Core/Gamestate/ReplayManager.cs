/*
 * Records the orders dispatched during a game together with a saved starting gamestate, and plays
 * them back by reloading that state and queuing the orders again. The mode field decides what
 * OnOrderDispatched does: while recording it appends each order, and during playback it ends
 * playback once the dispatcher is empty. Replays are stored as .bwr files in a Replays folder
 * under the user data path.
 */
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using UnityEngine;
using System.IO;


namespace GalsaNia.BW.Game.Core.Gamestate
{
    public class ReplayManager
    {
        Replay _currentReplay;
        int _playHead;
        public enum ReplayMode { Idle=0, Recording=1, Playback = 2}
        ReplayMode _state;
        GameApplication _game;

        public ReplayManager(GameApplication game)
        {
            _game = game;
            // Subscribed once at construction, so every dispatched order passes through
            // OnOrderDispatched in every mode.
            _game.Game.OrderDispatcher.OnOrderDispatched += OnOrderDispatched;
        }

        public void StartRecording()
        {
            _state = ReplayMode.Recording;
            var serializer = _game.Resources.GetSerializer("battleworldsreplay");
            _currentReplay = new Replay(serializer);
            // The gamestate is saved before any order is appended, so playback begins from the
            // state in which the recorded orders were given.
            _game.Game.SaveGamestate(_currentReplay.StartGameState);
        }

        public void StopRecording()
        {
            _state = ReplayMode.Idle;
        }

        public void StartReplay()
        {
            // Does nothing when no replay has been recorded or loaded.
            if (_currentReplay != null)
            {
                _state = ReplayMode.Playback;
                // Loading leaves the running game, which empties the dispatcher, so the orders are
                // queued once the loaded game has started.
                _game.Game.Processor.GameStarted += QueueOrders;
                _game.StateHandler.LoadGame(_currentReplay.StartGameState, _game.StateHandler.CampaignId, _game.StateHandler.CampaignNodeId, _game.StateHandler.MapGuid);
            }
        }

        void QueueOrders(object sender, System.EventArgs e)
        {
            // Unsubscribes first, so the orders are queued for this one game start only.
            _game.Game.Processor.GameStarted -= QueueOrders;
            var id = _currentReplay.GetOrder(0).Id;
            // The dispatcher is reset to the id of the first recorded order, and then every order
            // is queued in recorded order.
            _game.Game.OrderDispatcher.Reset(id);
            _playHead = 0;
            while (_playHead < _currentReplay.GetNumOrders())
            {
                var order = _currentReplay.GetOrder(_playHead++);
                _game.Game.OrderDispatcher.Queue(order);
            }
        }

        public void AbortReplay()
        {
            // Acts only during playback, then returns to idle and rewinds the play head.
            if (_currentReplay != null && _state == ReplayMode.Playback)
            {
                _game.Game.OrderDispatcher.Reset(0);
                _state = ReplayMode.Idle;
                _playHead = 0;
            }
        }

        public void Load(string fileName)
        {
            Debug.Log("Loading Replay from " + fileName);
            var reader = _game.Resources.GetFileAsSerializer(GetReplayPath(fileName), "battleworldsreplay");
            _currentReplay = new Replay(reader);
        }

        public void Save(string fileName)
        {
            Debug.Log("Saving Replay to " + fileName);
            _game.Resources.WriteFileContents(GetReplayPath(fileName), _currentReplay.Data.GetAsString());
        }

        private string GetReplayPath(string fileName)
        {
            var path = _game.Config.UserDataPath;
            path = System.IO.Path.Combine(path, "Replays");
            // Creates the folder on demand; for example, the name "duel" gives Replays/duel.bwr
            // under the user data path.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var fsPath = Path.Combine(path, fileName + ".bwr");
            return fsPath;
        }

        void OnOrderDispatched (object sender, OrderEventArgs e)
        {
            if (_state == ReplayMode.Recording)
            {
                _currentReplay.AppendOrder(e.Order);
                return;
            }

            // Playback ends on the first dispatch that leaves the dispatcher queue empty.
            if (_state == ReplayMode.Playback && _game.Game.OrderDispatcher.IsEmpty)
            {
                AbortReplay();
            }
        }
    }
}
