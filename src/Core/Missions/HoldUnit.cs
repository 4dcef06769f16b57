/*
 * Tracks how many units that pass the optional UnitFilter and are allied with the target's Team
 * exist, and marks the target a success once that count reaches UnitsToHold. Init takes a first
 * count and subscribes to the unit manager's team-change, add, death and removal events. Each of
 * those runs Check, which recounts and raises the changed event when the number moved. Deinit
 * removes the same four handlers and drops the manager reference, so it pairs with Init. State is
 * only ever set to Success here; a later drop below UnitsToHold does not change it.
 */
using System.Linq;

using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Missions
{
    public class HoldUnit : MissionTarget
    {
        private int _unitsToHold;
        private int _currentCount;

		public HoldUnit() { }
		
        public IUnitFilter UnitFilter { get; set; }
        public int UnitsToHold { get { return _unitsToHold; } set { _unitsToHold = value; } }

        public override void Init(GameProcessor processor, UnitManager units)
        {
            base.Init(processor, units);
            // Seeds the count so that the first Check raises the changed event only if the number
            // actually differs from this starting value.
            _currentCount = GetCount();
            _unitManager.OnUnitChangedTeam += OnUnitManagerOnUnitChangedTeam;
            _unitManager.OnUnitAdded += OnUnitManagerOnUnitAdded;
            _unitManager.OnUnitDied += OnUnitDiedOrRemoved;
            _unitManager.OnUnitRemoved += OnUnitDiedOrRemoved;
        }

        private void OnUnitDiedOrRemoved(object sender, UnitEventArgs e)
        {
            if (Check())
            {
                State = MissionState.Success;
            }
        }

        private void OnUnitManagerOnUnitAdded(object sender, UnitEventArgs unitEventArgs)
        {
            if (Check())
            {
                State = MissionState.Success;
            }
        }

        private void OnUnitManagerOnUnitChangedTeam(object sender, UnitChangedEventArgs e)
        {
            if (Check())
            {
                State = MissionState.Success;
            }
        }

        private int GetCount()
        {
            // With no filter set, every unit allied with Team counts.
            return _unitManager.GetUnits()
                .Where(each => (UnitFilter == null || UnitFilter.Match(each)) && each.IsAlly(Team))
                .Count();
        }

        private bool Check()
        {
            var prevCount = _currentCount;
            // Example: the previous count is 3, the new count is 4 and UnitsToHold is 4; the
            // changed event fires and Check returns true.
            _currentCount = GetCount();

            if (_currentCount != prevCount)
            {
                FireChangedEvent();
            }

            return _currentCount >= UnitsToHold;
        }

        public override void Deinit() {
            _unitManager.OnUnitChangedTeam -= OnUnitManagerOnUnitChangedTeam;
            _unitManager.OnUnitAdded -= OnUnitManagerOnUnitAdded;
            _unitManager.OnUnitDied -= OnUnitDiedOrRemoved;
            _unitManager.OnUnitRemoved -= OnUnitDiedOrRemoved;
            _unitManager = null;
        }

        public override string GetStatusText(Translator translator) {
            if(!string.IsNullOrEmpty(TextToken)) {
				// The "current" and "target" replacements give the translated text the live count
				// and the goal.
				var replacements = new[] { new KeyValuePair<string, string>("current", GetCount().ToString()), new KeyValuePair<string, string>("target",UnitsToHold.ToString())};
				return base.GetStatusText(translator, replacements);
			}
            // {1} is the goal and {0} the live count, so the goal appears first in the sentence.
            return string.Format("Control {1} units! You currently control {0}.", GetCount(), UnitsToHold);
        }
    }
}
