using System.Linq;
using UnityEngine;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Weapons;

using Pixelpracht.Geometry2D;


namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    /// <summary>
    /// Base class for visual orders.
    /// </summary>
    public class UnitOrderVisualisationEventArgs : UnitEventArgs
    {
        public UnitOrderVisualisationEventArgs(Unit unit) : base(unit) { }
    }

    /// <summary>
    /// Command the respective unit's module to hide itself from vision.
    /// </summary>
    public class VisualizeHideStatusEventArgs : UnitOrderVisualisationEventArgs
    {
        /// <summary>
        /// True to hide the unit, false to show it again.
        /// </summary>
        public bool state;

        public VisualizeHideStatusEventArgs(Unit unit, bool state) : base(unit) 
        {
            this.state = state;
        }
    }
}
