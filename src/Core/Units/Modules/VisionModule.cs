using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// Vision module providing vision of several ranges to a unit.
    /// </summary>
    public class VisionModule : Module, VisibilityLayer.IViewer, IMapListener, ITeamListener
    {
        #region Fields

        /// <summary>
        /// Holds the vision points for this unit
        /// </summary>
        private PropertySet _properties;

        #endregion

        #region Properties

        /// <summary>
        /// The amount of points the unit can see
        /// </summary>
        public int VisionPoints
        {
            get
            {
                // Units without a vision property see nothing: 0 points.
                if (_properties.Has("vision"))
                {
                    return (int)_properties.Get("vision");
                }
                return 0;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Called when a unit is added to the map
        /// </summary>
        /// <param name="map">The map this unit was added to.</param>
        /// <param name="field">The position this unit occupies after the move</param>
        /// <param name="dir">The facing of this unit after the move</param>
        /// <remarks>Not called by PlacementModule, but by ModulePlacementMediator</remarks>
        public void AddToMap(Map map, Hex field, SegmentDirection dir)
        {
            // Viewers are kept per team. If the team has no layer, the unit adds no vision, and
            // MoveTo and RemoveFromMap then do nothing.
            _visLayer = map.Visibility.GetLayer(Container.Unit.Team);
            if (null != _visLayer)
            {
                _visLayer.RegisterViewer(this);
            }
        }

        /// <summary>
        /// Updates the position of the unit for this module
        /// and informs the game that visibility potentially changed.
        /// </summary>
        /// <param name="field">The position this unit occupies after the move</param>
        /// <param name="dir">The facing of this unit after the move</param>
        /// <remarks>Not called by PlacementModule, but by ModulePlacementMediator</remarks>
        public void MoveTo(Hex field, SegmentDirection dir)
        {
            if (null != _visLayer)
            {
                _visLayer.UpdateViewer(this);
            }
        }

        /// <summary>
        /// The OtherUnitMovedOnYou method. Returns always null.
        /// </summary>
        /// <param name="otherUnit">The otherUnit to handle.</param>
        /// <returns>Null always.</returns>
        public Unit OtherUnitMovedOnYou(Unit otherUnit)
        {
            // Vision never reacts to another unit entering this field.
            return null;
        }

        /// <summary>
        /// Called by our container when this unit was removed from the map.
        /// </summary>
        public void RemoveFromMap()
        {
            if (null != _visLayer)
            {
                _visLayer.DeregisterViewer(this);
                // Cleared so that a second RemoveFromMap or a later MoveTo does nothing.
                _visLayer = null;
            }
        }

        /// <summary>
        /// Change team of a unit. Causes update of Viewer and Visibility.
        /// </summary>
        /// <param name="oldTeam">Old team.</param>
        /// <param name="newTeam">New team.</param>
        public void ChangeTeam(int oldTeam, int newTeam)
        {
            // Relies on Unit.Team already holding the new team, because AddToMap reads it.
            // Removing first deregisters from the old team's layer.
            if (Container.Unit.Placement.IsOnMap)
            {
                RemoveFromMap();
                AddToMap(Container.Unit.Placement.Map, Container.Unit.Placement.Position, Container.Unit.Placement.Direction);
            }
        }

        public Hex Position
        {
            get
            {
                // The viewer position is always the unit's current placement, read on each access.
                return Container.Unit.Placement.Position;
            }
        }
        #endregion

        
        private VisibilityLayer _visLayer;

        public VisionModule(PropertySet properties)
        {
            _properties = properties;
        }
    }
}
