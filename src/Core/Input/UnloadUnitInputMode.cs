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
	/// Input mode for choosing a field next to the transport where the carried unit is put down.
	/// </summary>
	public class UnloadUnitInputMode : BaseInputMode
	{
		private Unit _unitToUnload;
		private MobilityOverlay _targetFieldsHighlight;
		private Unit _containerUnit;
		private Boolean _valid;
		private List<Hex> _reachableHexes;

		public UnloadUnitInputMode(Unit unitToUnload, Unit containerUnit, Map map)
			: base(map)
		{
			_unitToUnload = unitToUnload;
			_containerUnit = containerUnit;
			_targetFieldsHighlight = new MobilityOverlay(map.Highlights);
			_valid = false;
		}

		public override void Start(Hex? mouseOverHex)
		{
			Logger.Log("UnloadUnitInputMode.Start()", LogLevel.Log);

			Hex containerPos = _containerUnit.Placement.Position;

			MovementModule movement = _unitToUnload.Modules.FindFirst<MovementModule>();
			ContainerModule container = _containerUnit.Modules.FindFirst<ContainerModule>();

			// startHex is not used below.
			HexSegment startHex = new HexSegment(containerPos, SegmentDirection.North);

			// get all fields which are free and have distance 1 to the container unit
			_reachableHexes = new List<Hex>();
			// The candidate fields come from the container's UnloadHexes; each is kept only if it
			// is a legal hex for the carried unit's movement.
			if (container.CanUnload())
			{
				foreach (var hex in container.UnloadHexes)
				{
					if (movement.IsLegalHex(hex, container.UnloadToContainerAllowed))
					{
						_reachableHexes.Add(hex);
					}
				}
			}

			// With no legal field, the transport shows a failed-move cue; the mode still starts,
			// with an empty range.
			if (_reachableHexes.Count == 0)
			{
				var vm = _containerUnit.Modules.FindFirst<VisualisationModule>();
				vm.FireFailedMove(InvalidHexReason.NoFreeAdjecentFields);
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

			// With the mouse off the map, _valid keeps its last value; a click there issues no order.
			if (!mouseOverHex.HasValue)
				return;

			_valid = false;

			// is the mouse over any reachable field?
			if (_reachableHexes.Contains(mouseOverHex.Value))
			{
				_valid = true;

				// create a list of highlight hexes for the path
				List<Hex> path = new List<Hex>();
				// An unload is a single step, so the path is just the target hex.
				path.Add(mouseOverHex.Value);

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
				// mouseOverHex is checked again here, since _valid may remain set after the mouse
				// has left the map.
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
