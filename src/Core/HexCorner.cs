/*
 * Identifies one corner of a hex by the hex's X,Y and a direction, and steps around its six
 * corners and the edges between them. Directions are cast to int and wrapped modulo 6, so only
 * values 0 to 5 come back. Segments pair this corner with a derived segment direction.
 */
namespace GalsaNia.BW.Game.Core
{
    public struct HexCorner
    {
        public int X;
        public int Y;
        public CornerDirection Dir;

        public HexCorner(int x, int y, CornerDirection dir)
        {
            X = x;
            Y = y;
            Dir = dir;
        }

        public HexCorner(Hex hex, CornerDirection dir)
        {
            X = hex.X;
            Y = hex.Y;
            Dir = dir;
        }

        public static implicit operator Hex( HexCorner corner )
        {
            return new Hex( corner.X, corner.Y );
        }

        public HexSegment SegmentCCW
        {
            get { return new HexSegment( this, SegDirCCW( Dir ) ); }
        }

        public HexSegment SegmentCW
        {
            get { return new HexSegment( this, SegDirCW( Dir ) ); }
        }

        public static CornerDirection CornerDirCCW( CornerDirection dir )
        {
            var offset = (int) dir;
            // Adding 5 instead of subtracting 1 keeps the sum non-negative before the modulo, so
            // corner 0 wraps to 5.
            return (CornerDirection) ( ( offset + 5 )%6 );
        }

        public static CornerDirection CornerDirCW( CornerDirection dir )
        {
            var offset = (int) dir;
            return (CornerDirection) ( ( offset + 1 )%6 );
        }

        public static SegmentDirection SegDirCCW( CornerDirection corner )
        {
            var offset = (int) corner;
            // The counter-clockwise segment sits one index before the corner: corner 0 gives
            // segment 5, corner 3 gives segment 2.
            return (SegmentDirection) ( ( offset + 5 )%6 );
        }

        public static SegmentDirection SegDirCW( CornerDirection corner )
        {
            var offset = (int) corner;
            // The clockwise segment shares the corner's index, so corner 4 gives segment 4.
            return (SegmentDirection) ( ( offset )%6 );
        }

        public HexCorner NextCW
        {
            get { return new HexCorner( this, CornerDirCW( Dir ) ); }
        }

        public HexCorner NextCCW
        {
            get { return new HexCorner( this, CornerDirCCW( Dir ) ); }
        }

        /// <summary>
        /// Odd columns count as low.
        /// </summary>
        public bool IsLow
        {
            get { return X%2 == 1; }
        }

        public bool IsHigh
        {
            get { return X%2 == 0; }
        }

        public override string ToString()
        {
            return "[" + X + "," + Y + "," + Dir + "]";
        }
    }
}
