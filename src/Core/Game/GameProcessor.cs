/*
 * Contains the active players and the current state of the game
 * Also includes the logic for following the rules of sequence through the game's turns
 * Raises events when the game, rounds and turns start and end
 */

using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

using Pixelpracht.Drawing;

namespace GalsaNia.BW.Game.Core.Game
{
    /// <summary>
    /// Runs the turn sequence for a list of players. It tracks the active player, round and turn,
    /// and advances them in response to BeginTurn and EndTurn player orders given to ExecuteOrder.
    /// It raises events around each step, and it saves or restores the players and the turn
    /// position.
    /// </summary>
    public class GameProcessor : IOrderExecuter, IRegistryEntry
    {
        public event EventHandler<GameProcessorEventArgs> GameStarted;
        public event EventHandler<GameProcessorEventArgs> RoundStarted;
        public event EventHandler<GameProcessorEventArgs> TurnStarted;
        public event EventHandler<EventArgs> GameStopped;
        public event EventHandler<EventArgs> RoundEnded;
        public event EventHandler<PlayerEventArgs> TurnEnding;
        public event EventHandler<PlayerEventArgs> TurnEnded;

        private List<Player> _players; // Players in turn order starting with the first player
        /// <summary>
        /// Index of _currentPlayer in _players; BeginTurn advances it and wraps to 0 at the end of
        /// the list.
        /// </summary>
        private int _currentPlayerIdx;
        private Player _currentPlayer;
        /// <summary>
        /// Most recent local human whose turn started; cleared by ClearPlayers.
        /// </summary>
        private Player _lastLocalHuman;

        /// <summary>
        /// Turn position read by Deserialize and used by StartAfterLoad.
        /// </summary>
        private int _startTeam;
        private int _startRound;
        private int _startTurn;
        /// <summary>
        /// True only while StartAfterLoad runs, so events raised during that start carry the flag.
        /// </summary>
        private Boolean _startAfterLoad;

        public Player CurrentPlayer
        {
            get { return _currentPlayer; }
        }

        public Player LastLocalHuman
        {
            get
            {
                // Before any local human has had a turn, falls back to the last local human in the
                // list, or null if there is none.
                if (_lastLocalHuman != null)
                {
                    return _lastLocalHuman;
                }
                else
                {
                    return _players.FindLast(delegate(Player player)
                        {
                            return player.PlayerType == PlayerType.LocalHuman;
                        });
                }
            }
        }

        

        public Player NextPlayer
        {
            get
            {
                // Wraps around: with three players and index 2, (2 + 1) % 3 gives the first
                // player.
                return _players[(_currentPlayerIdx + 1) % _players.Count];
            }
        }

        public int CurrentRound { get; private set; }
        /// <summary>
        /// Counts every player turn, not turns per round. With two players, the second player's
        /// first turn is turn 2 and the first player's next turn is turn 3 in round 2.
        /// </summary>
        public int CurrentTurn { get; private set; }

        public GameProcessor(GameInstance game)
        {
            _players = new List<Player>();
        }

        public void AddPlayer(Player player)
        {
            _players.Add(player);
        }

        /// <summary>
        /// Returns the first player with that team number, or null.
        /// </summary>
        public Player GetPlayer(int team)
        {
            foreach (Player player in _players)
            {
                if (player.Team == team)
                {
                    return player;
                }
            }
            return null;
        }

        public void ClearPlayers()
        {
            _players.Clear();
            _lastLocalHuman = null;
        }

        /// <summary>
        /// Starts a new game with the first added player in round 1, turn 1; at least one player
        /// must have been added.
        /// </summary>
        public void Start()
        {
            _startAfterLoad = false;
            Start(_players[0].Team, 1, 1);
        }

        public void Stop()
        {
            // Players are cleared before GameStopped is raised, so handlers see an empty list.
            ClearPlayers();
            FireGameStopped();
        }

        /// <summary>
        /// Resumes the turn position stored by Deserialize, which must run first; events raised
        /// during this start report that they follow a load.
        /// </summary>
        public void StartAfterLoad()
        {
            _startAfterLoad = true;
            Start(_startTeam, _startRound, _startTurn);
            _startAfterLoad = false;
        }

        /// <summary>
        /// Events are raised in the order GameStarted, RoundStarted, then TurnStarted for the
        /// active player. The index is taken from the found player so BeginTurn advances from
        /// there.
        /// </summary>
        private void Start(int activeTeam, int round, int turn)
        {
            _currentPlayer = GetPlayer(activeTeam);
            CurrentTurn = turn;

            _currentPlayerIdx = _players.IndexOf(_currentPlayer);
            CurrentRound = round;

            FireGameStarted();
            FireRoundStarted();
            StartTurn();
        }

        /// <summary>
        /// Raises TurnEnding then TurnEnded for the current player, and RoundEnded after the last
        /// player in the list. The next player is chosen by BeginTurn, not here.
        /// </summary>
        private Boolean EndTurn()
        {
            Logger.Log("End Turn", LogLevel.Log);
            FireTurnEnding(_currentPlayer);
            FireTurnEnded(_currentPlayer);
            if (_currentPlayerIdx == _players.Count - 1)
            {
                FireRoundEnded();
            }

            return true;            
        }

        private Boolean BeginTurn()
        {
            Logger.Log("Begin Turn", LogLevel.Log);
            // Advances to the next player. Passing the end wraps to index 0, starts a new round
            // and raises RoundStarted before the new turn's TurnStarted.
            _currentPlayerIdx = _currentPlayerIdx + 1;
            CurrentTurn = CurrentTurn + 1;
            if (_currentPlayerIdx >= _players.Count)
            {
                _currentPlayerIdx = 0;
                CurrentRound = CurrentRound + 1;
                FireRoundStarted();
            }

            _currentPlayer = _players[_currentPlayerIdx];
            StartTurn();

            return true;
        }

        private void FireRoundStarted()
        {
            if (RoundStarted != null)
            {
                RoundStarted(this, new GameProcessorEventArgs(null, _startAfterLoad));
            }
        }

        private void FireRoundEnded()
        {
            if (RoundEnded != null)
            {
                RoundEnded(this, EventArgs.Empty);
            }
        }

        private void StartTurn()
        {

            // Remembers local humans as they start turns so LastLocalHuman can return the latest
            // one.
            if (_currentPlayer.PlayerType == PlayerType.LocalHuman)
            {
                _lastLocalHuman = _currentPlayer;
            }
            
            FireTurnStarted(_currentPlayer);
        }

        private void FireGameStopped()
        {
            if (GameStopped != null)
            {
                GameStopped(this, EventArgs.Empty);
            }
        }

        private void FireGameStarted()
        {
            if (GameStarted != null)
            {
                GameStarted(this, new GameProcessorEventArgs(null, _startAfterLoad));
            }
        }

        private void FireTurnEnding(Player currentPlayer)
        {
            if (TurnEnding != null)
            {
                TurnEnding(this, new PlayerEventArgs(currentPlayer));
            }
        }

        private void FireTurnEnded(Player currentPlayer)
        {
            if (TurnEnded != null)
            {
                TurnEnded(this, new PlayerEventArgs(currentPlayer));
            }
        }

        private void FireTurnStarted(Player nextPlayer)
        {
            if (TurnStarted != null)
            {
                TurnStarted(this, new GameProcessorEventArgs(nextPlayer, _startAfterLoad));
            }
        }

        public IEnumerable<Player> GetPlayers()
        {
            return _players;
        }

        #region Serialization

        public void Serialize(IGraphSerializer processorNode)
        {
            // Nothing is written without players; Deserialize likewise returns early when the
            // players node is missing.
            if (_players.Count == 0)
            {
                return;
            }

            // Falls back to the first player when no game has started.
            Player current = CurrentPlayer ?? _players[0];
            processorNode.SetAttribute("currentTeam", current.Team);
            processorNode.SetAttribute("currentRound", this.CurrentRound);
            processorNode.SetAttribute("currentTurn", this.CurrentTurn);


            IGraphSerializer playersNode = processorNode.CreateChildNode("players");

            foreach (Player player in GetPlayers())
            {
                IGraphSerializer playerNode = playersNode.CreateChildNode("player");
                playerNode.SetAttribute("name", player.Name);
                playerNode.SetAttribute("team", player.Team);
                playerNode.SetAttribute("type", player.PlayerType);
                // The color is stored as "r,g,b" byte values, the form LoadColor reads back.
                playerNode.SetAttribute("color", String.Format("{0},{1},{2}", player.Color.RedByte, player.Color.GreenByte, player.Color.BlueByte));
                if (player.AlliedTeams != null)
                {
                    foreach (int allyTeam in player.AlliedTeams)
                    {
                        IGraphSerializer allyNode = playerNode.CreateChildNode("ally");
                        allyNode.SetAttribute("team", allyTeam);
                    }
                }
            }
        }

        public void Deserialize(IGraphSerializer processorNode)
        {
            if (processorNode.GetChildNode("players") == null)
            {
                return;
            }

            // Missing attributes read as 0.
            int currentActiveTeam = processorNode.GetAttribute<int>("currentTeam", 0);
            int currentRound = processorNode.GetAttribute<int>("currentRound", 0);
            int currentTurn = processorNode.GetAttribute<int>("currentTurn", 0);


            Player[] players = LoadPlayers(processorNode);

            // Existing players are replaced by the loaded ones; the turn position is only stored
            // here and applied by StartAfterLoad.
            ClearPlayers();
            Player activePlayer = null;

            foreach (Player player in players)
            {
                AddPlayer(player);

                if (player.Team == currentActiveTeam)
                {
                    activePlayer = player;
                }

            }

            // The saved current team is expected to match one of the loaded players.
            _startTeam = activePlayer.Team;
            _startRound = currentRound;
            _startTurn = currentTurn;
        }


        public bool IsHotSeat()
        {
            // True when every player is a local human; an empty list also gives true.
            bool result = true;
            foreach (Player x in _players)
            {
                if (x.PlayerType != PlayerType.LocalHuman)
                {
                    result = false;
                }
            }
            return result;
        }

        public bool IsSinglePlayer()
        {
            // Counts players that are local human or remote; the result is true when that count is
            // exactly one.
            int localPlayers =0;
            foreach (Player x in _players)
            {
                if (x.PlayerType ==  PlayerType.LocalHuman || x.PlayerType == PlayerType.Remote)
                {
                    localPlayers++;
                }
            }
            return localPlayers == 1;
        }

        /// <summary>
        /// Builds Player objects from the players node without touching the current list, and
        /// returns null when given no node.
        /// </summary>
        public static Player[] LoadPlayers(IGraphSerializer processorNode)
        {
            if (processorNode == null)
            {
                return null;
            }

            List<Player> players = new List<Player>();

            IGraphSerializer playersNode = processorNode.GetChildNode("players");
            foreach (IGraphSerializer playerNode in playersNode.GetChildNodes("player"))
            {
                string name = playerNode.GetAttribute<string>("name", null);

                int team = playerNode.GetAttribute<int>("team", 0);
                // A missing type attribute means a local human.
                PlayerType type = PlayerType.LocalHuman;
                if (playerNode.HasAttribute("type"))
                {
                    type = playerNode.GetAttribute<PlayerType>("type", PlayerType.LocalHuman);
                }

                Player player = new Player(team, type);
                player.Name = name;
                player.Color = LoadColor(playerNode.GetAttribute("color", String.Empty));

                List<int> alliedTeams = new List<int>();
                foreach (IGraphSerializer allyNode in playerNode.GetChildNodes("ally"))
                {
                    int allyTeam = allyNode.GetAttribute<int>("team", 0);
                    // Ally entries with team 0 or less are dropped.
                    if (allyTeam > 0)
                    {
                        alliedTeams.Add(allyTeam);
                    }
                }
                player.AlliedTeams = alliedTeams.ToArray();
                players.Add(player);
            }

            return players.ToArray();
        }

        /// <summary>
        /// Loads the color from an "r,g,b" string of byte values. Falls back to red if the string is not in that form.
        /// </summary>
        private static Pixelpracht.Drawing.Color LoadColor(string colorstring)
        {
            string[] colors = colorstring.Split(',');
            // Starts as opaque red, so a string without exactly three comma-separated parts keeps
            // red. byte.Parse throws on parts that are not whole numbers from 0 to 255.
            Pixelpracht.Drawing.Color color = new Color(1.0, 0.0, 0.0, 1.0);
            if (colors.Length == 3)
            {
                color.RedByte = byte.Parse(colors[0]);
                color.GreenByte = byte.Parse(colors[1]);
                color.BlueByte = byte.Parse(colors[2]);
            }

            return color;
        }

        #endregion Serialization

        public Boolean ExecuteOrder(Order o)
        {
            // Only BeginTurn and EndTurn actions are handled; any other action returns false.
            PlayerOrder.ActionType action = (o as PlayerOrder).Action;
            switch (action)
            {
                case (PlayerOrder.ActionType.BeginTurn):
                    return BeginTurn();
                case (PlayerOrder.ActionType.EndTurn):
                    return EndTurn();
                default:
                    {
                        return false;
                    }
            }
        }

        public string UniqueID
        {
            get { return "Processor"; }
        }

        #region Alliance/Enemies

        internal bool AreAllies(int team1, int team2)
        {
            // Team 0 is neither ally nor enemy of anyone.
            if (team1 == 0 || team2 == 0)
            {
                return false;
            }
            if (team1 == team2)
            {
                return true;
            }
            Player player1 = GetPlayer(team1);
            if (player1 == null)
            {
                return false;
            }

            // Only team1's ally list is consulted, so the result can differ if the teams are
            // swapped.
            return player1.HasAlly(team2);

        }

        internal bool AreEnemies(int team1, int team2)
        {
            if (team1 == 0 || team2 == 0)
            {
                return false;
            }
            if (team1 == team2)
            {
                return false;
            }
            Player player1 = GetPlayer(team1);
            if (player1 == null)
            {
                return false;
            }

            // Any other known team not in team1's ally list is an enemy; an unknown team1 gives
            // false for both checks.
            return !player1.HasAlly(team2);

        }

        #endregion


    }
}
