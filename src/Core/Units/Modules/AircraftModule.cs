using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// Module for the aircraft type, containing the functionality to reduce the fuel on turnend to a unit.
    /// </summary>
    public class AircraftModule : Module, IGameProcessorListener, IGamestateListener
    {
        private HealthModule _healthModule;
        /// <summary>
        /// Guards against charging fuel twice in one turn; it is saved so a reload within the turn
        /// does not charge again.
        /// </summary>
        private bool _payedThisTurn;

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            _healthModule = moduleContainer.FindFirst<HealthModule>();
        }

        #region IGameProcessorListener Members

        public void TurnStarted(Player player, bool isRestart)
        {
            // The fuel is reduced at the end of the active player's turn, that way all players can see how
            // much fuel he has left.

            if (player.Team != Container.Unit.Team || isRestart)
            {
                return;
            }
            _payedThisTurn = false;
        }

        public void TurnEnded(Player player)
        {
            // Runs for every player's turn end, but Pay charges at most once until the owner's
            // next TurnStarted clears the flag.
            if (Container.Unit.Placement.IsOnMap)
            {
                // Sometime transporting a unit creates aircraft's on non game-field hexes, so check if they are on the field.
                Pay();

                // Try to destroy the aircraft if it has no fuel left
                if (!Container.Unit.Resources.Has("fuel", 1))
                {
                    // Destroyed when below 1 fuel after paying; each turn takes 10 fuel, so 25
                    // fuel lasts two turns, with 5 left after the second.
                    _healthModule.Destroy(Container.Unit);
                }
            }
        }

        private void Pay()
        {
            if (!_payedThisTurn)
            {
                _payedThisTurn = true;
                Container.Unit.Resources.ChangeAmount("fuel", -10);
            }
        }

        #endregion

        #region IGamestateListener Members

        public void LoadGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer node = unitNode.GetChildNode("aircraft");
            if (node != null)
            {
                _payedThisTurn = node.GetAttribute("payed", false);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            // A false flag writes no node; loading then leaves the flag at its current value
            // rather than resetting it.
            if (_payedThisTurn)
            {
                IGraphSerializer node = unitNode.CreateChildNode("aircraft");
                node.SetAttribute("payed", _payedThisTurn);
            }
        }

        #endregion
    }
}
