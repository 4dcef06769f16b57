/*
 * Stores terrain heights for hex corners and centers in a flat array addressed through NodeIndex,
 * plus a separate per-hex corner bonus. SetHeight writes the heights. CalculateNormals then
 * derives one normal per hex triangle, from the center to two adjacent corners, into a second flat
 * array addressed through SegmentIndex. SampleNormal blends those triangle normals for a corner, a
 * center or a biased point on a segment. Both index methods offset columns that HexGrid reports as
 * low.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public class MapTopography
    {
        private readonly int[] _lowOffsets = new int[7];
        private readonly int[] _highOffsets = new int[7];

        private int _width;
        private int _height;
        /// <summary>
        /// Nodes per row. For example, width 4 gives 2 + 6 + 0 = 8, and width 5 gives 2 + 6 + 1 =
        /// 9.
        /// </summary>
        private int _line;
        private float[] _nodes;
        private float[] _bonus;

        private Vector3[] _segmentNormals;
        private int _segLine;

        public MapTopography(int width, int height)
        {
            _width = width;
            _height = height;
            _line = 2 + (width / 2) * 3 + (width % 2);
            int numLines = 2 + height * 2;
            // Example: width 4 and height 3 give 8 rows of 8 nodes plus 4, so 68 heights.
            int numNodes = numLines * _line + numLines / 2;

            _nodes = new float[numNodes];
            // Seven bonus slots per hex, one per corner direction value shifted by one.
            _bonus = new float[width*height*7];
        }

        public void Clear()
        {
        }

        public void CalculateNormals()
        {
            _segLine = 3 * _width;
            // Segments sit three per column in 2 * height + 1 rows.
            int cntSegments = _segLine * (_height*2+1);

            _segmentNormals = new Vector3[cntSegments];

            for (int x = 0; x < _width; x++)
            {
                for (int y = 0; y < _height; y++)
                {
                    for (int l = 0; l < 6; l++)
                    {
                        HexSegment segment = new HexSegment(x, y, (SegmentDirection) l);
                        int index = SegmentIndex(segment);
                        // Each normal reads the heights stored at this moment, so this must run
                        // after all SetHeight calls.
                        _segmentNormals[index] = CalculateNormal(segment);
                    }
                }
            }
        }

        private bool Contains(HexSegment segment)
        {
            return segment.X >= 0 && segment.X < _width && segment.Y >= 0 && segment.Y < _height;
        }

        private int SegmentIndex(HexSegment segment)
        {
            // Example: width 4 makes _segLine 12. Segment x = 1, y = 2 in a column that is not low
            // starts at 3 + 48 = 51, so the northern three are 51 to 53 and the southern three 63
            // to 65. A low column moves both one row down.
            int index = segment.X*3;
            index += segment.Y*_segLine*2;
            if (HexGrid.IsLowCollumn(segment.X))
            {
                index += _segLine;
            }

            int highAdd = index + _segLine;

            switch (segment.Dir)
            {
                case SegmentDirection.NorthWest: return index;
                case SegmentDirection.North: return index + 1;
                case SegmentDirection.NorthEast: return index + 2;
                case SegmentDirection.SouthWest: return highAdd;
                case SegmentDirection.South: return highAdd + 1;
                case SegmentDirection.SouthEast: return highAdd + 2;
                default: return 0;
            }
        }

        public Vector3 SampleNormal(HexCorner corner)
        {
            Vector3 normal = new Vector3();

            if (corner.Dir == CornerDirection.Center)
            {
                // The center sums all six triangles of the hex, walking counter-clockwise.
                HexSegment segment = corner.SegmentCW;

                for (int n = 0; n < 6; n++)
                {
                    normal += _segmentNormals[SegmentIndex(segment)];
                    segment = segment.NextCCW;
                }
            }
            else
            {
                // Collects the segments touching this corner: the two of this hex beside it, their
                // counterparts across the edges, and one further segment next to each counterpart.
                List<HexSegment> segments = new List<HexSegment>(6);
                segments.Add(corner.SegmentCCW);
                segments.Add(segments.Last().Counterpart);
                segments.Add(segments.Last().NextCCW);
                segments.Add(corner.SegmentCW);
                segments.Add(segments.Last().Counterpart);
                segments.Add(segments.Last().NextCW);

                foreach (HexSegment segment in segments)
                {
                    // Segments of hexes outside the map are skipped, so edge corners average fewer
                    // triangles.
                    if (!Contains(segment))
                        continue;

                    int index = SegmentIndex(segment);
                    normal += _segmentNormals[index];
                }
            }

            return normal.normalized;
        }

        public Vector3 SampleNormal(HexSegment segment, float horizontalBias, float verticalBias)
        {
            Vector3 normal = _segmentNormals[SegmentIndex(segment)];
            // if there is a top counterpart
            if (verticalBias > 0 && Contains(segment.Counterpart))
            {
                // With a positive verticalBias, the counterpart's normal is added only when the
                // counterpart lies inside the map; otherwise nothing is added.
                int counterIndex = SegmentIndex(segment.Counterpart);
                Vector3 counterNormal = _segmentNormals[counterIndex];
                normal += counterNormal*verticalBias;
            }
            else if (verticalBias < 0)
            {
                // A negative verticalBias blends toward the hex center's averaged normal by the
                // bias's magnitude.
                Vector3 centerNormal = SampleNormal(segment.CornerCenter);
                normal += centerNormal*-verticalBias;
            }

            // A positive horizontalBias uses the clockwise segment and a negative one the
            // counter-clockwise segment. For example, 0.5 adds half the clockwise normal before
            // normalizing.
            if (horizontalBias > 0)
            {
                int otherIndex = SegmentIndex(segment.NextCW);
                Vector3 otherNormal = _segmentNormals[otherIndex];
                normal += otherNormal*horizontalBias;
            }
            else if (horizontalBias < 0)
            {
                int otherIndex = SegmentIndex(segment.NextCCW);
                Vector3 otherNormal = _segmentNormals[otherIndex];
                normal += otherNormal*-horizontalBias;
            }

            return normal.normalized;
        }

        public Vector3 GetNormal(HexSegment segment)
        {
            return _segmentNormals[SegmentIndex(segment)];
        }

        private Vector3 CalculateNormal(HexSegment segment)
        {
            // Positions use unit edge length, with y taken from the stored heights. The cross
            // product of the two center-to-corner vectors gives the triangle's unit normal.
            Vector3 center = HexGrid.HexToWorldPos(segment, 1);
            center.y = _nodes[NodeIndex(segment.X, segment.Y, CornerDirection.Center)];
            Vector3 a = HexGrid.CornerToWorldPos(segment.CornerCCW, 1);
            a.y = _nodes[NodeIndex(segment.CornerCCW)];
            Vector3 b = HexGrid.CornerToWorldPos(segment.CornerCW, 1);
            b.y = _nodes[NodeIndex(segment.CornerCW)];

            return Vector3.Cross(a - center, b - center).normalized;
        }

        public void SetHeight(HexCorner field, float normalizedHeight, float cornerBonusHeight = 0)
        {
            int index = NodeIndex(field);
            _nodes[index] = normalizedHeight;

            // Bonus slots run seven per hex in row-major hex order, the direction value plus one
            // selecting the slot.
            index = (field.X + field.Y * _width)*7 + ((int) field.Dir + 1);
            _bonus[index] = cornerBonusHeight;
        }

        public float GetHeight(HexCorner field)
        {
            return _nodes[NodeIndex(field)];
        }

        public float GetCornerBonus(HexCorner field)
        {
            int index = (field.X + field.Y*_width)*7 + ((int) field.Dir + 1);

            return _bonus[index];
        }

        public bool IsComplex(HexSegment segment)
        {
            // True when the segment lies in the map and its unit normal is tilted away from
            // straight up.
            return Contains(segment) && Vector3.Dot(GetNormal(segment), Vector3.up) < 1;
        }

        private int NodeIndex(HexCorner corner)
        {
            return NodeIndex(corner.X, corner.Y, corner.Dir);
        }

        private int NodeIndex(int x, int y, CornerDirection dir)
        {
            // primary index is at the west corner of this hex
            // x / 2 to round down
            int index = (x/2)*3;

            // Hex row y uses node rows 2y, 2y + 1 and 2y + 2; the middle row holds its west
            // corner, center and east corner.
            index += (y*2 + 1)*_line;

            // the corners on the line above
            int indexUp = index - _line;

            // the corners on the line below
            int indexDown = index + _line;

            // add offset if current collumn is a low one
            if (HexGrid.IsLowCollumn(x))
            {
                // Low columns start one row further down and are shifted by one or two nodes
                // within their rows.
                indexUp += _line + 2;
                index += _line + 1;
                indexDown += _line + 2;
            }

            // Example: width 4 (_line 8), x = 2, y = 0 in a column that is not low gives index 11.
            // So West is 11, Center 12, East 13, NorthWest 3, NorthEast 4, SouthWest 19 and
            // SouthEast 20.
            switch (dir)
            {
                case CornerDirection.Center: return index + 1;
                case CornerDirection.NorthWest: return indexUp;
                case CornerDirection.NorthEast: return indexUp + 1;
                case CornerDirection.East: return index + 2;
                case CornerDirection.SouthEast: return indexDown + 1;
                case CornerDirection.SouthWest: return indexDown;
                case CornerDirection.West: return index;
                default: return 0;
            }
        }
    }
}
