/*
 * Input mode for choosing where a unit lays a mine. Start gathers the empty hexes the unit's mine
 * layer module allows and highlights them. update tracks whether the hovered hex is one of them.
 * mouseUp queues a lay mine order on an interact click over such a hex, and Stop removes the
 * highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Input
{
    public class LayMineInputMode : BaseInputMode
    {
        Unit _mineLayer;
        List<Hex> _reachableHexes;
        Overlay _overlay;

        /// <summary>
        /// Refreshed in update only while the mouse is over a hex.
        /// </summary>
        bool _valid;

        public LayMineInputMode(Unit mineLayerUnit, Map map)
            : base(map)
        {
            _mineLayer = mineLayerUnit;
            _valid = false;
            _overlay = new Overlay(map.Highlights);
        }

        public override void Start(Hex? mouseOverHex)
        {
            // The unit must have a MineLayerModule, since the result is used without a null check.
            MineLayerModule module = _mineLayer.Modules.FindFirst<MineLayerModule>();
            // Calculate reachable hexes.
            _reachableHexes = new List<Hex>();
            foreach (var hex in module.DeployHexes)
            {
                // Occupied hexes are excluded even when the module would allow a mine there.
                if (map.Units[hex] == null && module.CanLayMineAt(map, hex))
                    _reachableHexes.Add(hex);
            }
            // The highlight is anchored at the mine layer's current position.
            _overlay.Add(_reachableHexes, HighlightType.ACCESSABLE, _mineLayer.Placement.Position);
            base.Start(mouseOverHex);
        }

        protected override void update()
        {
            base.update();
            // Off the map, _valid keeps its previous value, which is why mouseUp also checks
            // mouseOverHex.
            if (!mouseOverHex.HasValue)
                return;

            _valid = false;
            if (_reachableHexes.Contains(mouseOverHex.Value))
            {
                _valid = true;
            }
        }

        public override void mouseUp(InputManager.MouseFunction button)
        {
            base.mouseUp(button);

            // Only clicks carrying the INTERACT flag go any further.
            if ((button & InputManager.MouseFunction.INTERACT) == 0)
                return;

            Logger.Log("LayMineInputMode:mouseup valid? "+_valid+" mo: "+(mouseOverHex==null?"null":mouseOverHex.ToString()),LogLevel.Log);

            // The order is queued only when the last update found the hovered hex among the
            // reachable hexes and the mouse is still over the map.
            if (_valid && mouseOverHex.HasValue)
                OrderDispatcher.Queue(new LayMineOrder(_mineLayer, mouseOverHex.Value));
        }

        public override void Stop()
        {
            base.Stop();
            // Removes the reachable-hex highlight that Start added.
            _overlay.Clear(HighlightSet.Behavior.Instant);
        }
    }
}
