
/*
 * A GameMode holding a GameProcessor; its EndTurn override has an empty body and does nothing.
 */
namespace GalsaNia.BW.Game.Core.Game
{
    public class HotSeatGameMode : GameMode
    {
        GameProcessor _processor;

        public HotSeatGameMode(GameProcessor processor)
        {
            this._processor = processor;
        }

        public override void EndTurn()
        {

        }
    }
}
