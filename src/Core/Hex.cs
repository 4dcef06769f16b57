/*
 * Hex-grid position in column-offset coordinates, where a column's parity decides how its diagonal
 * neighbours shift vertically. Neighbour lookup, direction detection and distance all depend on
 * that parity. Rotation converts to the two-axis NonOrthoCoordinates, rotates there and converts
 * back, so both types must keep matching conversion formulas. Equality and hashing use both
 * components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Grounds;

namespace GalsaNia.BW.Game.Core
{
    public struct Hex : IEquatable<Hex>
    {
        public static Hex ORIGIN = new Hex(0, 0);

        public int X;
        public int Y;

        public Hex(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Inverse of the NonOrthoCoordinates(Hex) conversion. Coordinates (0,1) give X=1 and
        /// Y=floor(0.5-0)=0, so Hex (1,0) round-trips.
        /// </summary>
        public Hex(NonOrthoCoordinates coords)
        {
            X = coords.X + coords.Y;
            Y = (int)Math.Floor(((float)coords.Y / 2) - ((float)coords.X / 2));
        }

        public bool IsLow
        {
            // Math.Abs is needed because C# keeps the sign in %, so X=-1 gives -1 % 2 == -1. With
            // Abs, odd columns on both sides of zero count as low.
            get { return (Math.Abs(X) % 2 == 1); }
        }

        public bool IsHigh
        {
            get { return (Math.Abs(X) % 2 == 0); }
        }

        public static bool operator ==(Hex a, Hex b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Hex a, Hex b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public bool Equals(Hex other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        public int Distance(Hex other)
        {
            if (this == other)
                return 0;

            // convert to cube coordinates
            int xThis = (int)Math.Floor((double)this.X / 2) - this.Y;
            int xOther = (int)Math.Floor((double)other.X / 2) - other.Y;
            int zThis = (int)Math.Ceiling((double)this.X / 2) + this.Y;
            int zOther = (int)Math.Ceiling((double)other.X / 2) + other.Y;

            // calculate the distance
            int dx = xOther - xThis;
            int dz = zOther - zThis;

            // When dx and dz share a sign, or one is zero, the steps add up: (0,0) to (2,0) gives
            // dx=1, dz=1 and distance 2. With opposite signs, as (0,0) to (0,1) with dx=-1 and
            // dz=1, they overlap and the larger magnitude, 1, is the distance.
            if (dx * dz >= 0)
            {
                return Math.Abs(dx) + Math.Abs(dz);
            }

            return Math.Max(Math.Abs(dx), Math.Abs(dz));
        }

        public override bool Equals(object __other)
        {
            return (__other is Hex && this == (Hex)__other);
        }

        public override int GetHashCode()
        {
            return this.X ^ this.Y;
        }

        /// <summary>
        /// Rotates count steps about the origin via RotateAround.
        /// </summary>
        public static Hex Rotate(Hex toRotate, int count)
        {
            return RotateAround(toRotate, new Hex(0, 0), count);
        }

        public static Hex RotateAround(Hex toRotate, Hex rotationCenter, int count)
        {
            NonOrthoCoordinates o = NonOrthoCoordinates.RotateAround(
                new NonOrthoCoordinates(toRotate),
                new NonOrthoCoordinates(rotationCenter),
                count
            );
            return new Hex(o);
        }

        /// <summary>
        /// Inverse of GetNeighbour: returns which of the six directions leads to an adjacent hex,
        /// using the same parity rules. A hex that is not adjacent, including this hex itself,
        /// throws NotSupportedException.
        /// </summary>
        public SegmentDirection GetDirection(Hex neighbour)
        {
            int nx = neighbour.X;
            int ny = neighbour.Y;

            if (nx == this.X && ny == this.Y - 1)
                return SegmentDirection.North;

            if (nx == this.X + 1 && ny == (IsLow ? this.Y : this.Y - 1))
                return SegmentDirection.NorthEast;

            if (nx == this.X + 1 && ny == (IsLow ? this.Y + 1 : this.Y))
                return SegmentDirection.SouthEast;

            if (nx == this.X && ny == this.Y + 1)
                return SegmentDirection.South;

            if (nx == this.X - 1 && ny == (IsLow ? this.Y + 1 : this.Y))
                return SegmentDirection.SouthWest;

            if (nx == this.X - 1 && ny == (IsLow ? this.Y : this.Y - 1))
                return SegmentDirection.NorthWest;

            throw new NotSupportedException("Direction could not be determined");
        }

        /// <summary>
        /// Walks distance single steps, recomputing parity at each hex, because one fixed offset
        /// cannot be applied across columns of different parity. A distance of zero or less returns
        /// this hex.
        /// </summary>
        public Hex GetNeighbour(SegmentDirection direction, int distance)
        {
            Hex result = this;
            for (int i = 0; i < distance; i++)
            {
                result = result.GetNeighbour(direction);
            }
            return result;
        }

        public IEnumerable<Hex> Neighbours
        {
            get
            {
                // Casts 0 to 5 to SegmentDirection and yields the neighbour in each.
                for (int direction = 0; direction < 6; direction++)
                {
                    yield return GetNeighbour((SegmentDirection)direction);
                }
            }
        }

        public Hex GetNeighbour(SegmentDirection direction)
        {
            int x = this.X;
            int y = this.Y;
            // Only diagonal moves depend on parity: from odd column (1,0) NorthEast is (2,0), from
            // even column (0,0) it is (1,-1). A direction value outside the six cases leaves the
            // coordinates unchanged.
            switch (direction)
            {
                case SegmentDirection.North:
                    y--;
                    break;
                case SegmentDirection.NorthEast:
                    x++;
                    if (!IsLow)
                    {
                        y--;
                    }
                    break;
                case SegmentDirection.SouthEast:
                    x++;
                    if (IsLow)
                    {
                        y++;
                    }
                    break;
                case SegmentDirection.South:
                    y++;
                    break;
                case SegmentDirection.SouthWest:
                    x--;
                    if (IsLow)
                    {
                        y++;
                    }
                    break;
                case SegmentDirection.NorthWest:
                    x--;
                    if (!IsLow)
                    {
                        y--;
                    }
                    break;
            }
            return new Hex(x, y);
        }

        public override string ToString()
        {
            return "[" + X + "," + Y + "]";
        }

        public Hex Offset(int xOffset, int yOffset)
        {
            return new Hex(X + xOffset, Y + yOffset);
        }
    }
}
