/*
 * Trigger action that stops the current dialog through the game's dialog manager. It caches the
 * manager when registered with a game, so RegisterWithGame must come before Execute.
 */
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class StopDialog : Action
    {
        private DialogManager _dialogs;

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _dialogs = game.Dialogs;
        }

        public override void Execute(IEventContext e)
        {
            _dialogs.StopDialog();
        }

        public override string ToString()
        {
            return "Stop Dialog";
        }
    }
}
