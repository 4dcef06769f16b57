/*
 * Holds when no unit from the game's unit manager matches the filter. A null filter matches every
 * unit, so the condition then holds only when there are no units at all. RegisterWithGame must run
 * before Evaluate, because it sets the manager that Evaluate reads.
 */
using System.ComponentModel;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Triggers.Conditions
{
    public class NoUnitLeftCondition : Condition
    {
        UnitManager _unitManager;

        [Browsable(false)]
        public IUnitFilter UnitFilter { get; set; }


        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _unitManager = game.Units;
        }

        public override bool Evaluate(IEventContext iEventContext)
        {
            foreach (var unit in _unitManager.GetUnits())
            {
                if (UnitFilter == null || UnitFilter.Match(unit))
                {
                    // A single match is enough to fail, so the loop stops early.
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return " No unit left of " + UnitFilter;
        }
    }
}
