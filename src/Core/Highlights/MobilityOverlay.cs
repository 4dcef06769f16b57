/*
 * Shows a unit's reachable hexes and its planned path as highlight sets on the HighlightManager.
 * The current sets and the last reachable set are cached. Each call can then remove the previous
 * highlight before adding the new one, and ShowRange can skip redrawing an unchanged range.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Highlights
{
    public class MobilityOverlay : Overlay
    {
        HighlightSet _accessible;
        HighlightSet _path;

        HashSet<Hex> _accessibleFields = new HashSet<Hex>();

        public MobilityOverlay(HighlightManager manager)
            : base(manager) 
        { }

        public override void Clear(HighlightSet.Behavior style = HighlightSet.Behavior.Instant)
        {
            // Resetting the cache here means the next ShowRange redraws even an identical range.
            _accessible = null;
            _path = null;
            _accessibleFields.Clear();
            base.Clear(style);
        }

        public void ShowPath(List<Hex> pathingResult)
        {
            if (_path != null)
            {
                Remove(_path, HighlightSet.Behavior.Vanish);
            }

            if (pathingResult != null && pathingResult.Count > 0)
            {
                int lastPathIndex = pathingResult.Count - 1;

                List<HighlightSet.Entry> entries = new List<HighlightSet.Entry>();
                // Each hex except the last gets an arrow toward the next hex. For example,
                // [(0,0),(0,1)] puts a South arrow on (0,0) and the mouse-over mark on (0,1).
                // Consecutive hexes must be adjacent, or GetDirection throws.
                for (int i = 0; i < pathingResult.Count; i++)
                {
                    if (i < lastPathIndex)
                    {
                        SegmentDirection dir = pathingResult[i].GetDirection(pathingResult[i + 1]);
                        entries.Add(new HighlightSet.Entry(HighlightType.MOVEDIRECTION, pathingResult[i], dir));
                    }
                    else
                    {
                        entries.Add(new HighlightSet.Entry(HighlightType.ACCESSABLE_MOUSE_OVER, pathingResult[i], SegmentDirection.North));
                    }
                }

                _path = Add(entries, HighlightType.MOVEDIRECTION, pathingResult[0]);
            }
            else
            {
                _path = null;
            }
        }

        public void ShowRange(IEnumerable<Hex> reachable, Hex sourcePos)
        {
            // Compares as sets, so a change only in order or duplicates in reachable does not
            // trigger a redraw.
            if (!_accessibleFields.SetEquals(reachable))
            {
                _accessibleFields.Clear();
                _accessibleFields.UnionWith(reachable);

                if (_accessible != null)
                {
                    Remove(_accessible, HighlightSet.Behavior.Shrink);
                }


                if (reachable != null)
                {
                    _accessible = Add(reachable, HighlightType.ACCESSABLE, sourcePos);
                }
                else
                {
                    _accessible = null;
                }
            }
        }
    }
}
