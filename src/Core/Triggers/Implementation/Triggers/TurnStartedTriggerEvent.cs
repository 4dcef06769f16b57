using System.Xml.Serialization;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    /// <summary>
    /// TurnStartedTriggerEvent.
    /// </summary>
    public class TurnStartedTriggerEvent : TriggerEvent
    {
        /// <summary>
        /// Cached game processor
        /// </summary>
        GameProcessor processor;

        /// <summary>
        /// Gets or sets the round
        /// </summary>
        public int Round { get; set; }

        /// <summary>
        /// Gets or sets the team.
        /// </summary>
        public int Team { get; set; }

        /// <summary>
        /// Constructor of TurnStartedTriggerEvent.
        /// </summary>
        public TurnStartedTriggerEvent()
        {
            // -1 means any team and any round.
            Team = -1;
            Round = -1;
        }
        public override void UnregisterFromGame()
        {
            
            Logger.Log("TurnStartedTriggerEvent: Unregister From Game", LogLevel.Log);            
            // The null check makes repeated unregistering harmless.
            if (processor != null)
            {
                processor.TurnStarted -= OnTurnStarted;
                processor = null;
            }
        }

        public override void RegisterWithGame(GameInstance game)
        {
            Logger.Log("TurnStartedTriggerEvent: Register With Game", LogLevel.Log);
            processor = game.Processor;
            processor.TurnStarted += OnTurnStarted;
        }

        private void OnTurnStarted(object sender, GameProcessorEventArgs e)
        {
            // Fires only when both filters pass; a negative Team or Round matches everything. The
            // context passed on is empty.
            if(e.Player.Team == Team || Team < 0)
                if(processor.CurrentRound == Round || Round < 0)
                    OnTriggered(new ItemEventArgs<IEventContext>(new EventContext()));
        }

        /// <summary>
        /// Converts the event to string.
        /// </summary>
        /// <returns> The string representation. </returns>
        public override string ToString()
        {
            // Wildcards print as -1, for example "Round -1 of team 2 started".
            return string.Format("Round {0} of team {1} started", Round, Team);
        }
    }
}
