namespace GalsaNia.BW.Game.Core
{
    /// <summary>
    /// Represents one of the six segments of a hex tile.
    /// </summary>
    public struct HexSegment
    {
        /// <summary>
        /// X Coordinate
        /// </summary>
        public int X;
        
        /// <summary>
        /// Y Coordinate
        /// </summary>
        public int Y;

        /// <summary>
        /// Direction of the segment
        /// </summary>
        public SegmentDirection Dir;

        /// <summary>
        /// Creates a new HexSegment
        /// </summary>
        /// <param name="x">X Coordinate</param>
        /// <param name="y">Y Coordinate</param>
        /// <param name="dir">Direction of the segment</param>
        public HexSegment(int x, int y, SegmentDirection dir = SegmentDirection.North)
        {
            X = x;
            Y = y;
            Dir = dir;
        }

        /// <summary>
        /// Creates a new HexSegment
        /// </summary>
        /// <param name="hex">The hex tile the segment belongs to</param>
        /// <param name="dir">Direction of the segment</param>
        public HexSegment(Hex hex, SegmentDirection dir = SegmentDirection.North)
        {
            X = hex.X;
            Y = hex.Y;
            Dir = dir;
        }

        public static implicit operator Hex(HexSegment field)
        {
            return new Hex(field.X, field.Y);
        }

        public Hex Hex
        {
            get { return new Hex(X, Y); }
        }

        /// <summary>
        /// Odd column
        /// </summary>
        public bool IsLow
        {
            // Uses C# remainder, so a negative odd X gives -1 and is neither low nor high.
            get { return X % 2 == 1; }
        }

        /// <summary>
        /// Even column
        /// </summary>
        public bool IsHigh
        {
            get { return X % 2 == 0; }
        }

        public static SegmentDirection SegDirCCW(SegmentDirection dir)
        {
            // Adding 5 instead of subtracting 1 keeps the value non-negative: direction 0 steps
            // back to 5.
            var val = ((int)dir + 5) % 6;
            return (SegmentDirection)val;
        }

        public static SegmentDirection SegDirCW(SegmentDirection dir)
        {
            var val = ((int)dir + 1) % 6;
            return (SegmentDirection)val;
        }

        public HexSegment NextCCW
        {
            get { return new HexSegment(Hex, SegDirCCW(Dir)); }
        }

        public HexSegment NextCW
        {
            get { return new HexSegment(Hex, SegDirCW(Dir)); }
        }

        public HexSegment Opposite
        {
            get
            {
                var val = ((int)Dir + 3) % 6;
                return new HexSegment(X, Y, (SegmentDirection)val);
            }
        }

        /// <summary>
        /// The same edge seen from the neighbouring hex: that neighbour with the opposite
        /// direction, e.g. direction 1 becomes 4.
        /// </summary>
        public HexSegment Counterpart
        {
            get
            {
                Hex hex = Hex.GetNeighbour(Dir);
                var val = ((int)Dir + 3) % 6;
                return new HexSegment(hex, (SegmentDirection)val);
            }
        }

        internal static CornerDirection CornerDirectionCCW(SegmentDirection neighbour)
        {
            return (CornerDirection)neighbour;
        }

        /// <summary>
        /// The clockwise corner of a segment has the next corner index, wrapping 5 round to 0; the
        /// counter-clockwise corner shares the segment's own index.
        /// </summary>
        internal static CornerDirection CornerDirectionCW(SegmentDirection neighbour)
        {
            var val = ((int)neighbour + 1) % 6;
            return (CornerDirection)val;
        }

        public HexCorner CornerCenter
        {
            get { return new HexCorner(Hex, CornerDirection.Center); }
        }

        public HexCorner CornerCCW
        {
            get { return new HexCorner(Hex, CornerDirectionCCW(Dir)); }
        }

        public HexCorner CornerCW
        {
            get { return new HexCorner(Hex, CornerDirectionCW(Dir)); }
        }

        public override string ToString()
        {
            return "[" + X + "," + Y + "," + Dir + "]";
        }
    }
}
