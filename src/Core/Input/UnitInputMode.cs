/*
 * Input mode used while a unit is selected. When started with a hovered hex, it shows the units
 * that threaten the selected unit's position and outlines that position. Any mouse-up selects the
 * hovered hex on the map and asks the manager to end this mode. Stopping the mode clears both
 * overlays.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Highlights;

namespace GalsaNia.BW.Game.Core.Input {
    public class UnitInputMode : InputMode {
        Unit unit;
        UnitManager unitManager;
        Map map;
        Hex? mouseOverHex;
        ThreatOverlay threatHighlight; // When hovering over a unit or the selected unit, also show the threats of the unit on the map
        Overlay selectedUnitHighlight;
        
        public UnitInputMode(Unit unit, UnitManager unitManager, Map map) {
            this.unit = unit;
            this.map = map;
            this.unitManager = unitManager;
            threatHighlight = new ThreatOverlay(map.Highlights);
            selectedUnitHighlight = new Overlay(map.Highlights);
        }

        public override void mouseDown(InputManager.MouseFunction button) {

        }

        public override void Start(Hex? mouseOverHex) {
            this.mouseOverHex = mouseOverHex;
            // With no hovered hex at start, no highlights are shown, and later hover changes only
            // record the hex without adding any.
            if (mouseOverHex.HasValue) {
                var sources = unitManager.FindThreats(unit, unit.Placement.Position);
                threatHighlight.ShowThreats(sources);
                selectedUnitHighlight.Clear();
                selectedUnitHighlight.Add(unit.Placement.Position, HighlightType.NEUTRAL);
            }
        }

        public override void Stop() {
            base.Stop();
            threatHighlight.Clear();
            selectedUnitHighlight.Clear();
        }

        public override void mouseUp(InputManager.MouseFunction button) {
            map.SelectHex(mouseOverHex);
            // The manager only reacts if this mode is current; it then calls Stop here and
            // restarts the default mode.
            if (Manager != null) Manager.StopInputMode(this);
        }

        public override void setMouseOverHex(Hex? mouseOverHex) {
            if (mouseOverHex == this.mouseOverHex) return;
            this.mouseOverHex = mouseOverHex;
        }
    }
}
