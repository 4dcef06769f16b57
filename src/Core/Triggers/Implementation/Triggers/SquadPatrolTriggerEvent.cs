/*
 * Moves a named AI squad along a list of hexes and fires the trigger as the squad reaches them. It
 * listens for the end of each turn and finds the squad among the AI player agents. When the squad
 * is within Distance of the current target hex, the squad's operation area is set to the next hex.
 * CurrentIndex keeps the target between turns, and Loop decides whether the route wraps back to
 * the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class SquadPatrolTriggerEvent : TriggerEvent
    {
        private List<Hex> _patrolHexes;
        /// <summary>
        /// The largest hex distance at which the squad counts as having reached its target; it is 2
        /// unless set.
        /// </summary>
        private int _distance = 2;
        private Map _map;
        private Core.AI.AiManager _ai;
        private GameProcessor _processor;

        public int CurrentIndex { get; set; }
        public string SquadName { get; set; }
        public bool Loop { get; set; }
        public int Distance { get { return _distance; } set { _distance = value; } }


        public override void RegisterWithGame(GameInstance game)
        {
            _map = game.Map;
            _ai = game.Ai;
            _processor = game.Processor;
            _processor.TurnEnded += OnTurnEnded;
        }

        public override void UnregisterFromGame()
        {
            if (_processor != null)
            {
                _processor.TurnEnded -= OnTurnEnded;
                _processor = null;
            }
        }

        /// <summary>
        /// Example with three hexes: reaching index 2 with Loop moves to 3, wraps to 0 and
        /// retargets hex 0. Without Loop the index stays at 2, and the trigger fires again at each
        /// later turn end while the squad stays near.
        /// </summary>
        private void OnTurnEnded(object sender, PlayerEventArgs e)
        {
            // Keeps the index in range if PatrolHexes was replaced by a shorter list; the route
            // needs at least one hex.
            if (CurrentIndex >= _patrolHexes.Count)
                CurrentIndex = _patrolHexes.Count - 1;

            var squad = GetSquadByName(SquadName);

            if (squad != null)
            {
                if (squad.SquadPosition.Distance(_patrolHexes[CurrentIndex]) <= _distance)
                {
                    if (CurrentIndex < _patrolHexes.Count - 1 || Loop)
                    {
                        CurrentIndex++;
                        if (CurrentIndex >= _patrolHexes.Count)
                            CurrentIndex = 0;

                        squad.OperationAreaCenter = _patrolHexes[CurrentIndex];
                    }
                    OnTriggered(new ItemEventArgs<IEventContext>(new EventContext()));
                }
            }
        }

        private Core.AI.Squad GetSquadByName(string squadname) 
        {
            foreach (var player in _ai.PlayerAgents)
            {
                var squad = player.GetSquad(SquadName);
                if (squad != null)
                    return squad;
            }
            return null;
        }

        private bool HasMember(Core.AI.Squad squad, int unitid)
        {
            foreach (var unit in squad.Members)
            {
                if (unit.Unit.Id == unitid)
                    return true;
            }
            return false;
        }

        public IEnumerable<Hex> PatrolHexes
        {
            get { return _patrolHexes; }
            // Copies the given hexes, so later changes to the caller's collection do not change
            // the route.
            set { _patrolHexes = new List<Hex>(value); }
        }

        public override string ToString()
        {
            return string.Format("Squad {0} Patrols Hexes {1}", SquadName, PatrolHexes.Aggregate(string.Empty, (soFar, next) => soFar + next.ToString()));
        }
    }
}
