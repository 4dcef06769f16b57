/*
 * Moves the camera toward units that the unit manager marks busy, and onto hexes the map reports
 * as focused. Initialization finds the camera and unit manager and subscribes to selection,
 * hex-focus and busy events; selection only records the selected unit, which later filters
 * candidates. Each frame, while the camera is still and busy units exist, it refocuses the current
 * focus unit while that unit stays busy, and otherwise picks the first busy unit that passes the
 * filters and lies outside the visible area.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// Focuses the camera on units that are being animated. This functionality is specific
    /// to this component, probably not of much use in other areas of the game.
    /// </summary>
    [AddComponentMenu( "GalsaNia/Battleworlds/Activity Focus" )]
    public class ActivityFocusComponent : GameComponent
    {
        #region Fields

        protected ManualCamMovement _view;
        protected UnitManagerComponent _unitMgr;

        public bool DoFocusCurrentPerspective;
        public bool DoFocusCurrentSelected;

        private Unit _selectedUnit;
        private Unit _focusUnit;

        #endregion

        #region Component Interface
        /// <summary>
        /// Returns false before subscribing anything if either the camera or the unit manager
        /// component is missing, so no handlers are attached in that case.
        /// </summary>
        public override bool InitializeComponent()
        {
            _view = GameApp.Components.Find<ManualCamMovement>();
            _unitMgr = GameApp.Components.Find<UnitManagerComponent>();

            if ( !_view || !_unitMgr )
            {
                return false;
            }
            this.Game.Units.OnUnitSelected += OnUnitSelected;
            this.Game.Map.HexFocused += Map_HexFocused;
            _unitMgr.UnitSetBusy += OnUnitSetBusy;

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            // Unsubscribes from the unit manager before the field is cleared; swapping this line
            // with the null assignment below would dereference null.
            _unitMgr.UnitSetBusy -= OnUnitSetBusy;
            _view = null;
            _unitMgr = null;
            this.Game.Units.OnUnitSelected -= OnUnitSelected;
            this.Game.Map.HexFocused -= Map_HexFocused;
        }

        void Map_HexFocused( object sender, Core.HexEventArgs e )
        {
            // Centres on the hex unconditionally; none of the focus flags or visibility checks
            // apply here.
            _view.CenterViewOn( _view.HexToWorld( e.Hex ) );
        }

        private void OnUnitSelected( object sender, UnitEventArgs e )
        {
            _selectedUnit = e.Unit;
        }

        /// <summary>
        /// Name says it all. Accepts unit that was set busy.
        /// </summary>
        /// <param name="unit"></param>
        private void OnUnitSetBusy( object sender, Core.Units.UnitEventArgs.UnitEventArgs e )
        {
            var unit = e.Unit;
            FocusUnit( unit );
        }

        /// <summary>
        /// Changes the focus to the passed-in unit.
        /// </summary>
        /// <param name="unit"></param>
        void FocusUnit( Unit unit )
        {
            if ( unit == null )
            {
                _focusUnit = null;
                return;
            }
            // While the camera is moving, or when no visibility layer exists, the call returns
            // without touching _focusUnit, so the previous focus stays.
            if ( _view.IsMoving )
            {

                return;
            }
            var visibility = Game.Map.Visibility.CurrentLayer;
            if ( visibility == null )
            {

                return;
            }

            // The unit is stored before the filters below, so a unit rejected by them still
            // remains the focus unit, and UpdateComponent keeps passing it back here while it is
            // busy.
            _focusUnit = unit;
            if ( _focusUnit == null )
            {

                return;
            }

            var team = Game.Map.Visibility.CurrentPerspectiveTeam;
            var area = _view.GetVisibleArea();
            // The area gets a negative margin of 20% of its width and 15% of its height, so a
            // 100-by-60 area gets -20 and -9; the camera only recentres when the unit's hex lies
            // outside the result.
            area.ApplyMargin( -area.Width * 0.2, -area.Height * 0.15 );

            var isAllyUnit = unit.Team == team;

            // With the flag false, units of the current perspective team are skipped; the selected
            // unit is skipped the same way below when DoFocusCurrentSelected is false.
            if ( !DoFocusCurrentPerspective && isAllyUnit )
            {

                return;
            }
            if ( !_unitMgr.IsVisible( unit ) )
            {

                return;
            }

            if ( !DoFocusCurrentSelected && unit == _selectedUnit )
            {

                return;
            }

            var hex = _focusUnit.Placement.Position;
            if ( !area.Contains( hex.X, hex.Y ) )
            {

                _view.CenterViewOn( _view.HexToWorld( hex ) );
            }
        }

        /// <summary>
        /// Called each frame, updates the focus.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void UpdateComponent( float deltaTime )
        {
            if ( _view.IsMoving ) return;

            if ( !_unitMgr.HasBusyUnits() ) return;

            // The existing focus takes priority while the unit manager still lists it among busy
            // units; a new candidate is searched for only once it is no longer busy.
            if ( _unitMgr.BusyUnits.Where( ctrl => ctrl.GetUnit() == _focusUnit ).Any() )
            {
                FocusUnit( _focusUnit );
                return;
            }

            var unit = GetFocusWorthyUnit();
            FocusUnit( unit );
        }

        /// <summary>
        /// Gets the next focusworthy unit and returns that, yep :)
        /// </summary>
        /// <returns></returns>
        private Unit GetFocusWorthyUnit()
        {
            

            var visibility = Game.Map.Visibility.CurrentLayer;
            if ( visibility == null ) return null;

            var team = Game.Map.Visibility.CurrentPerspectiveTeam;
            var area = _view.GetVisibleArea();
            area.ApplyMargin( -area.Width * 0.2, -area.Height * 0.15 );

            // Candidates are tried in BusyUnits order and the first one passing every filter wins;
            // returning null means none qualified, which clears the focus in FocusUnit.
            foreach ( var focusCandidate in _unitMgr.BusyUnits )
            {
                var isAllyUnit = focusCandidate.GetUnit().Team == team;

                if ( !DoFocusCurrentPerspective && isAllyUnit ) continue;

                if ( !DoFocusCurrentSelected && focusCandidate.GetUnit() == _selectedUnit ) continue;

                if ( !focusCandidate.IsVisible ) continue;

                // Only focus units that are not already in our view, makes it nicer imo
                var hex = focusCandidate.GetUnit().Placement.Position;
                if ( area.Contains( hex.X, hex.Y ) ) continue;

                return focusCandidate.GetUnit();
            }

            return null;
        }
        #endregion
    }
}
