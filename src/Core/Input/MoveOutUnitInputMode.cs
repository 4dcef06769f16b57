using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace GalsaNia.BW.Game.Core.Input
{
	/// <summary>
	/// Like unloading, but the carried unit may travel to any field it can reach from the
	/// transport's position, not only to the next field.
	/// </summary>
	public class MoveOutUnitInputMode : BaseInputMode
	{
		private Unit _unitToUnload;
		private MobilityOverlay _targetFieldsHighlight;
		private Unit _containerUnit;
		private Boolean _valid;
		private List<Hex> _reachableHexes;

		public MoveOutUnitInputMode(Unit unitToUnload, Unit containerUnit, Map map) : base(map)
		{
			_unitToUnload = unitToUnload;
			_containerUnit = containerUnit;
			_targetFieldsHighlight = new MobilityOverlay(map.Highlights);
			_valid = false;
		}

		public override void Start(Hex? mouseOverHex)
		{
			Logger.Log("MoveOutUnitInputMode.Start()", LogLevel.Log);

			Hex containerPos = _containerUnit.Placement.Position;

			MovementModule movement = _unitToUnload.Modules.FindFirst<MovementModule>();
		    ContainerModule container = _containerUnit.Modules.FindFirst<ContainerModule>();

			HexSegment startHex = new HexSegment(containerPos, SegmentDirection.North);

            // get all fields which are reachable from the container unit
            _reachableHexes = new List<Hex>();

            // When the transport cannot unload, the range stays empty and every click is ignored.
            if (container.CanUnload()) {
                // Reach is worked out from the transport's hex using the carried unit's own
                // movement module.
                foreach (Hex hex in movement.FindReachableFields(_containerUnit.Placement.Position)) {
                    _reachableHexes.Add(hex);
                }
            } else {
                Logger.Log("Cant unload!", LogLevel.Log);
            };

            if( !_reachableHexes.Any()) {
                Logger.Log("No reachable hexes!", LogLevel.Log);
            }


			// let the highlighter display this area
			_targetFieldsHighlight.ShowRange(_reachableHexes, containerPos);

            base.Start(mouseOverHex);
        }

		/// <summary>
		/// Update method (called every tick).
		/// Here we have to highlight the path from the unit's current position to the current mouse position (if it is on the field)
		/// </summary>
		protected override void update()
		{
			base.update();

			if (!mouseOverHex.HasValue)
				return;

			_valid = false;

			// is the mouse over any reachable field?
			if (_reachableHexes.Contains(mouseOverHex.Value))
			{
				_valid = true;

				// find a path and highlight it
                MovementModule movement = _unitToUnload.Modules.FindFirst<MovementModule>();
				// The highlighted path runs from the transport's hex to the hovered hex; the
				// queued order still only carries the target hex.
				List<Hex> path = new List<Hex>(movement.FindPath(_containerUnit.Placement.Position, mouseOverHex.Value));

				// send the hexes to the overlay
				_targetFieldsHighlight.ShowPath(path);
			}
			else
			{
				// otherwise let the overlay know so that it will remove the current highlights
				_targetFieldsHighlight.ShowPath(null);
			}
		}

		/// <summary>
		/// Input method (called by the input manager).
		/// </summary>
		/// <param name="button"></param>
		public override void mouseUp(InputManager.MouseFunction button)
		{
			base.mouseUp(button);

			// only LMB is relevant for unit moving
			if ((button & InputManager.MouseFunction.INTERACT) == 0)
				return;

			// find the path and issue the move order if it's a valid target
			if (_valid && mouseOverHex.HasValue)
			{
				OrderDispatcher.Queue(new UnloadUnitOrder(_containerUnit, _unitToUnload, mouseOverHex.Value));
			}
		}

		public override void Stop()
		{
			base.Stop();
			_targetFieldsHighlight.Clear(HighlightSet.Behavior.Instant);
		}
	}
}
