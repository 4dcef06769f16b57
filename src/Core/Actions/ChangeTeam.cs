/*
 * A trigger action that moves every unit matched by its filter to a new team, where a negative
 * team means the team of the unit carried by the triggering event. The loader reads and writes it
 * as an action node with type ChangeTeam, a newteam attribute and a filter child handled by
 * FilterFactory. RegisterWithGame must run before Execute so the unit manager is set.
 */
using System.ComponentModel;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Utils;
using System.Linq;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ChangeTeam : Action
	{
    	UnitManager _unitManager;
        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get;
            set;
        }
        
        public int NewTeam
        {
            get;
            set;
        }

        public override void RegisterWithGame( GameInstance game )
        {
            base.RegisterWithGame( game );
            _unitManager = game.Units;
        }

        #region IAction

        /// <summary>
        /// Example: NewTeam is -1 and the event carries a unit of team 2, so every matched unit
        /// moves to team 2; if the event carries no unit, -1 itself is passed to ChangeTeam.
        /// </summary>
        public override void Execute( IEventContext e )
        {
            var newTeam = NewTeam;

            if (newTeam < 0)
            {
                // The value keyed "unit" is preferred; the unkeyed lookup is only the fallback.
                var unit = e.GetValue<Unit>("unit") ?? e.GetValue<Unit>();
                if (unit != null)
                    newTeam = unit.Team;
            }

            // UnitFilter is called for each unit, so it must be set before Execute whenever the
            // manager holds units.
            foreach( var unit in _unitManager.GetUnits().Where(each => UnitFilter.Match(each)) )
            {
                _unitManager.ChangeTeam(unit, newTeam);
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format( "Change Team of unit matching \"{0}\" to {1}", UnitFilter, NewTeam );
        }
	}

    public class ChangeTeamActionLoader : ILoader<Action>
    {
        #region ILoader<Action> Members

        public Action Load( IGraphSerializer actionNode )
        {
            // Any other type value yields null, and a missing newteam attribute yields team 0.
            if ( actionNode.GetAttribute( "type", "" ) == "ChangeTeam" )
            {
                var changeTeamAction = new ChangeTeam();

                changeTeamAction.NewTeam = actionNode.GetAttribute<int>( "newteam", 0 );

                var filterNode = actionNode.GetChildNode( "filter" );
                changeTeamAction.UnitFilter = FilterFactory.CreateUnitFilter( filterNode );

                return changeTeamAction;
            }

            return null;
        }

        public bool Save( Action action, IGraphSerializer actionNode )
        {
            // Returns false and writes nothing for actions that are not ChangeTeam.
            if ( action is ChangeTeam )
            {
                var changeTeamAction = action as ChangeTeam;
                actionNode.SetAttribute( "type", "ChangeTeam" );
                actionNode.SetAttribute( "newteam", changeTeamAction.NewTeam );

                var filterNode = actionNode.CreateChildNode( "filter" );
                FilterFactory.SaveIUnitFilter( filterNode, changeTeamAction.UnitFilter );

                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new ChangeTeam();
        }
        public string Name
        {
            get { return "Change Team"; }
        }

        #endregion
    }
}
