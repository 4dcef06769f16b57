/*
 * Trims a hex path to its visible stretch by checking each hex with the manager, keeping one
 * hidden hex on each side, and records the final pose when the path ends visibly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Components {
	public class VisiblePath {
		public int StartIndex;
		public int StopIndex;

		public bool HasFinalDestination;
		public Vector3 FinalPosition;
		public Quaternion FinalRotation;

		public bool Invisible;

		public Hex[] Path;

		public VisiblePath(UnitManagerComponent mgr, IEnumerable<Hex> path) {
			_mgr = mgr;
			Path = path.ToArray();
			int length = Path.Length - 1;
			// StartIndex ends one before the first visible hex after index 0. For example, if
			// hexes 2 and 3 of five are visible, StartIndex is 1. No visible hex, or an empty
			// path, sets Invisible.
			for (StartIndex = 1; StartIndex <= length && mgr.IsHexVisible(Path[StartIndex]) == false; ++StartIndex)
				;
			StartIndex--;
			if (StartIndex >= length) {
				Invisible = true;
				return;
			}
			for (StopIndex = length; StopIndex > StartIndex && mgr.IsHexVisible(Path[StopIndex]) == false; --StopIndex)
				;
			// StopIndex is one past the last visible hex. In that example it is 4, and it becomes
			// length plus 1 when the last hex is visible.
			StopIndex++;

			HasFinalDestination = (StopIndex == length + 1 && Path.Length >= 2);
			if (HasFinalDestination) {
				Vector3 pos = GetScenePositionOfField(length);
				Vector3 prev = GetScenePositionOfField(length - 1);
				FinalPosition = pos;
				// Faces from the second-to-last hex toward the last.
				FinalRotation = Quaternion.LookRotation(pos - prev);
			}
		}

		public Vector3 GetScenePositionOfField(int index) {
			return _mgr.GetScenePositionOfField(Path, index);
		}

		private UnitManagerComponent _mgr;
	}
}
