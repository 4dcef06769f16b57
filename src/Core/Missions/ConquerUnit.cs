/*
 * Mission target that succeeds when enough non-allied units matching the filter become allies of
 * Team. It tracks unit ids in two lists: units still to conquer and units already conquered.
 * Unit-manager events keep both lists current. Added units join the list to conquer, and units
 * that die or are removed leave both lists. A team change moves the id over and then runs the win
 * check. Init must run before any event arrives, and Deinit unsubscribes and drops the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Missions
{
	public class ConquerUnit : MissionTarget
	{
		private IList<int> _conquerable;
		private IList<int> _conquered;
		public ConquerUnit() {
			_conquerable = new List<int>();
			_conquered = new List<int>();
			IsWinningCondition = true;
		}

		public IUnitFilter UnitFilter { get; set; }

		/// <summary>
		/// Zero makes Check require that no conquerable unit remains. Any other value is the number
		/// of conquered units needed; for example, 3 succeeds once the third unit has changed
		/// sides.
		/// </summary>
		private int _unitsToConquerZeroMeansAll;
		public int UnitsToConquerZeroMeansAll
		{
			get
			{
				return _unitsToConquerZeroMeansAll;
			}
			set
			{
				_unitsToConquerZeroMeansAll = value;
			}
		}

		public IList<int> Conquerable
		{
			get { return _conquerable; }
		}

		public IList<int> Conquered
		{
			get { return _conquered; }
		}

		public override void Init(GameProcessor processor, UnitManager units)
		{
			base.Init(processor, units);
			_unitManager.OnUnitChangedTeam += OnUnitManagerOnUnitChangedTeam;

			_unitManager.OnUnitAdded += OnUnitManagerOnUnitAdded;
			_unitManager.OnUnitDied += OnUnitDiedOrRemoved;
			_unitManager.OnUnitRemoved += OnUnitDiedOrRemoved;

            // The lists are built from the units present at Init, unless a saved game filled them;
            // units added later come in through OnUnitAdded.
            if (!_conquerable.Any() && !_conquered.Any())
                RefreshLists();
		}

        public override void Reset()
        {
            base.Reset();
            // Reset sets the state back to Started and rebuilds both lists from the current units,
            // which discards any earlier progress.
            State = MissionState.Started;

            RefreshLists();
        }

        private void RefreshLists() {
            // A unit qualifies when it is not allied to Team and either the filter matches it or
            // UnitFilter is null. The conquered list starts empty.
            _conquerable = _unitManager.GetUnits().Where(each => (UnitFilter == null || UnitFilter.Match(each)) && !each.IsAlly(Team)).Select(each => each.Id).ToList();
            _conquered = new List<int>(_conquerable.Count);
        }

		private void OnUnitDiedOrRemoved(object sender, UnitEventArgs e)
		{
			// A unit that dies or is removed is dropped from both lists, so it neither counts as
			// conquered nor is still required.
			if(_conquered.Contains(e.Unit.Id))
			{
				_conquered.Remove(e.Unit.Id);
			}
			if (_conquerable.Contains(e.Unit.Id))
			{
				_conquerable.Remove(e.Unit.Id);
			}
		}

		/// <summary>
		/// New units join the list to conquer as RefreshLists does: matched by the filter and not
		/// allied to Team.
		/// </summary>
		private void OnUnitManagerOnUnitAdded(object sender, UnitEventArgs unitEventArgs)
		{
			if ((UnitFilter == null || UnitFilter.Match(unitEventArgs.Unit)) && !unitEventArgs.Unit.IsAlly(Team))
			{
				_conquerable.Add(unitEventArgs.Unit.Id);
			}
		}

		private void OnUnitManagerOnUnitChangedTeam(object sender, UnitChangedEventArgs e)
		{
			// An id moves over only if it is still listed as conquerable and the unit is now
			// allied to Team.
			if(_conquerable.Contains(e.Unit.Id) && e.Unit.IsAlly(Team))
			{
				_conquerable.Remove(e.Unit.Id);
				_conquered.Add(e.Unit.Id);
			}
            // Check runs after every team change, even one that moved no id.
            if (Check())
            {
                State = MissionState.Success;
            }
		}

		private bool Check()
		{
		    if (_unitsToConquerZeroMeansAll == 0)
		    {
		        return !_conquerable.Any();
		    }

		    return _conquered.Count >= _unitsToConquerZeroMeansAll;
		}

		public override void Deinit()
		{
			_unitManager.OnUnitChangedTeam -= OnUnitManagerOnUnitChangedTeam;

			_unitManager.OnUnitAdded -= OnUnitManagerOnUnitAdded;
			_unitManager.OnUnitDied -= OnUnitDiedOrRemoved;
			_unitManager.OnUnitRemoved -= OnUnitDiedOrRemoved;

			_unitManager = null;
		}

		public override string GetStatusText( Translator translator )
		{
			if(!string.IsNullOrEmpty(TextToken))
			{
				// "current" is the conquered count and "target" is the number still in
				// conquerable, not the original total.
				var vars = new[]
				{
					new KeyValuePair<string, string>("current", _conquered.Count().ToString()),
					new KeyValuePair<string, string>("target", _conquerable.Count().ToString())
				};

				return base.GetStatusText(translator, vars);
			}

			// In the fallback text, {1} is the number still conquerable and {0} is the number
			// already conquered.
			return string.Format("Conquer {1} units! You currently have conquered {0}.", _conquered.Count(), _conquerable.Count());
		}
	}
}
