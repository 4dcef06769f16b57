using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// Module which you can conquer with other units.
    /// </summary>
    public class ConquerableModule: Module, IGamestateListener, ITeamListener
    {
        /// <summary>
        /// Fires when the state of the conquerabel has changed.
        /// </summary>
        public event EventHandler<UnitEventArgs.UnitEventArgs> ConquerableChanged;

        /// <summary>
        /// Fires when the unit changed the team.
        /// </summary>
        public event EventHandler<UnitEventArgs.UnitEventArgs> ChangedTeam;

        /// <summary>
        /// One entry per conquer step, each holding the team that owns that step; the array length
        /// is fixed by the constructor and never changes.
        /// </summary>
        private readonly int[] _conquerPoints;

        /// <summary>
        /// Indicates whether this instance is contested.
        /// When contested, the unit should not produce resources or train units.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is contested; otherwise, <c>false</c>.
        /// </value>
        public bool Contested
        {
            get;
            private set;
        }

        private Filter.IUnitFilter _unitFilter;

        public ConquerableModule(int conquerPoints)
        {
            // A count of zero gives an empty array, so CanConquer always returns false and Conquer
            // never changes anything.
            _conquerPoints = new int[conquerPoints];
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);

            // Runs after base.Init so Container is set; every point starts owned by the unit's
            // current team.
            Reset();
        }

        /// <summary>
        /// Resets the conquerable state.
        /// </summary>
        public void Reset()
        {
            int team = Container.Unit.Team;
            for (int i = 0; i < _conquerPoints.Length; i++)
            {
                _conquerPoints[i] = team;
            }
            Contested = false;
        }

        /// <summary>
        /// Gets an enumerator for all the conquer points.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetConquerPoints()
        { 
            for (int i = 0; i < _conquerPoints.Length; i++)
            {
                yield return _conquerPoints[i];
            }
        }

        /// <summary>
        /// Determines whether if the specified source unit can conquer this instance.
        /// </summary>
        /// <param name="sourceUnit">The source.</param>
        /// <returns>
        /// 	<c>true</c> if the specified source unit can conquer this instance; otherwise, <c>false</c>.
        /// </returns>
        internal bool CanConquer(Unit sourceUnit)
        {
            int team = sourceUnit.Team;
            bool hasEnemy = false;
            for (int i = 0; i < _conquerPoints.Length; i++)
            {
                // Any single point held by another team is enough to count as conquerable, not
                // only the last one.
                if (_conquerPoints[i] != team)
                {
                    hasEnemy = true;
                }
            }
            bool match = true;
            if (_unitFilter != null)
            {
                match = _unitFilter.Match(sourceUnit);
            }

            // A missing filter lets every unit conquer; a filter only narrows this down.
            return hasEnemy && match;
        }

        /// <summary>
        /// Conquer the unit.
        /// </summary>
        /// <param name="newTeam">The new team.</param>
        /// <param name="conquerPower">The conquer power.</param>
        internal void Conquer(int newTeam, int conquerPower)
        {
            bool hasChanged = false;
            bool change = false;
            // Points are taken in index order, one power per point that is not already newTeam;
            // points already owned are skipped without using power. Example: 4 points, power 2,
            // first point already ours gives points 1 and 2 taken.
            for (int i = 0; i < _conquerPoints.Length && conquerPower > 0; i++)
            {
                Logger.Log("i: " + i + " power: " + conquerPower, LogLevel.Log);

                if (_conquerPoints[i] != newTeam)
                {
                    _conquerPoints[i] = newTeam;
                    hasChanged = true;
                    // Taking the last point completes the capture: the team changes.
                    if (i == _conquerPoints.Length - 1)
                    {
                        change = true;
                    }
                    conquerPower--;
                }
            }

            // Contested is rebuilt from all points: true when any point differs from the first one.
            bool contested = false;
            for (int j = 1; j < _conquerPoints.Length; j++)
            {
                contested |= _conquerPoints[j] != _conquerPoints[0];
            }

            // The tag and event update only when a point actually flipped, so a call with zero
            // power fires nothing.
            if (hasChanged)
            {
                if (contested != Contested)
                {
                    Contested = contested;
                    if (contested)
                    {
                        Container.Unit.Tags.Add("contested");
                    }
                    else
                    {
                        Container.Unit.Tags.Remove("contested");
                    }
                }
                FireConquerableChanged();
            }

            if (change)
            {
                // ChangeTeam on the manager is expected to call back into ChangeTeam below, which
                // resets all points to the new team.
                Container.Unit.Manager.ChangeTeam(Container.Unit, newTeam);
                if (ChangedTeam != null)
                {
                    ChangedTeam(this, new UnitEventArgs.UnitEventArgs(Container.Unit));
                }
            }
        }

        /// <summary>
        /// Changes the team.
        /// </summary>
        /// <param name="oldTeam">The old team.</param>
        /// <param name="newTeam">The new team.</param>
        public void ChangeTeam(int oldTeam, int newTeam)
        {
            // Any team change, whether by capture or otherwise, clears progress and the contested
            // state.
            Reset();
        }

        /// <summary>
        /// Fires the ConquerableChanged event if there are listeners.
        /// </summary>
        private void FireConquerableChanged()
        {
            if (ConquerableChanged != null)
            {
                ConquerableChanged(this, new UnitEventArgs.UnitEventArgs(Container.Unit));
            }
        }

        #region IGamestateListener Members

        public void LoadGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer node = unitNode.GetChildNode("conquerable");
            if (node == null)
            {
                return;
            }

            foreach (IGraphSerializer subNode in node.GetChildNodes("point"))
            {
                // Entries with a missing or out-of-range index, or a negative team, are ignored
                // and keep their current value.
                var index = subNode.GetAttribute<int>("index", -1);
                var team = subNode.GetAttribute<int>("team", -1);
                if (index >= 0 && index < _conquerPoints.Length && team >= 0)
                {
                    _conquerPoints[index] = team;
                }
            }

            // Contested is rebuilt from the loaded points: true when any point differs from the
            // first one.
            bool contested = false;
            for (int i = 1; i < _conquerPoints.Length; i++)
            {
                contested |= _conquerPoints[i] != _conquerPoints[0];
            }
            Contested = contested;

            // A missing filter node keeps the filter that is already set instead of clearing it.
            IGraphSerializer filterNode = node.GetChildNode("filter");
            if (filterNode != null)
            {
                _unitFilter = Filter.FilterFactory.CreateUnitFilter(filterNode);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer node = unitNode.CreateChildNode("conquerable");
            for (int i = 0; i < _conquerPoints.Length; i++)
            {
                IGraphSerializer subNode = node.CreateChildNode("point");

                subNode.SetAttribute("index", i);
                subNode.SetAttribute("team", _conquerPoints[i]);
            }
            if (_unitFilter != null)
            {
                IGraphSerializer filterNode = node.CreateChildNode("filter");
                Filter.FilterFactory.SaveIUnitFilter(filterNode, _unitFilter);
            }
        }

        #endregion
    }
}
