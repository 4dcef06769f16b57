/*
 * Event hub for field-level happenings on the map: a unit entering or leaving a hex, and a team
 * discovering a hex. Callers use the Fire methods. Each one builds fresh event arguments and
 * raises the matching event with the bus as sender.
 */
using System;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Layers
{
    public class UnitFieldEventArgs : EventArgs
    {
        public Hex Field { get; set; }
        public Unit Unit { get; set; }
    }

    public class FieldDiscoveredEventArgs : EventArgs
    {
        public Hex Field { get; set; }
        /// <summary>
        /// Team that discovered the field, as passed to FireFieldDiscovered.
        /// </summary>
        public int Team { get; set; }
    }

    public class FieldBus
    {
        public event EventHandler<UnitFieldEventArgs> UnitEntered;
        public event EventHandler<UnitFieldEventArgs> UnitLeft;
        public event EventHandler<FieldDiscoveredEventArgs> FieldDiscovered;


        public void FireUnitEntered(Hex Field, Unit unit)
        {
            
            // With no subscribers the event field is null. This check prevents a
            // NullReferenceException and makes the call do nothing.
            if (UnitEntered != null)
            {
                UnitEntered(this, new UnitFieldEventArgs
                                      {
                                          Field = Field,
                                          Unit = unit
                                      });
            }
        }

        public void FireUnitLeft(Hex Field, Unit unit)
        {
            
            if (UnitLeft != null)
            {
                UnitLeft(this, new UnitFieldEventArgs
                                      {
                                          Field = Field,
                                          Unit = unit
                                      });
            }
        }

        /// <summary>
        /// Same pattern as the unit events, but it carries the discovering team instead of a unit.
        /// </summary>
        public void FireFieldDiscovered(Hex Field, int team)
        {
            if (FieldDiscovered != null)
            {
                FieldDiscovered(this, new FieldDiscoveredEventArgs
                {
                    Field = Field,
                    Team = team
                });
            }
        }
    }
}
