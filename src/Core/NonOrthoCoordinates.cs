/*
 * Two-axis hex coordinates used for rotation, sharing the axes Hex.Distance uses:
 * X=floor(hexX/2)-hexY and Y=ceil(hexX/2)+hexY. In these axes a turn about a centre is a linear
 * map. RotateAround shifts the point relative to the centre, applies one of five fixed maps and
 * shifts back. Hex converts to and from this type around each rotation.
 */
using System;
using GalsaNia.BW.Game.Core.Grounds;

namespace GalsaNia.BW.Game.Core
{
    public struct NonOrthoCoordinates : IEquatable<NonOrthoCoordinates>
    {
        public int X;
        public int Y;

        public NonOrthoCoordinates(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public NonOrthoCoordinates(Hex hex)
        {
            // Example: Hex (0,-1) gives X=0+1=1 and Y=0-1=-1. The float division makes -1/2f equal
            // -0.5, which floors to -1, where integer division would give 0.
            X = (int)Math.Floor(hex.X / 2f) - hex.Y;
            Y = (int)Math.Ceiling(hex.X / 2f) + hex.Y;
        }

        public static NonOrthoCoordinates Rotate(NonOrthoCoordinates toRotate, int count)
        {
            return RotateAround(toRotate, new NonOrthoCoordinates(0,0), count);
        }

        public static NonOrthoCoordinates RotateAround(NonOrthoCoordinates toRotate, NonOrthoCoordinates rotationCenter, int count)
        {
            // Normalises count into 0 to 5, so -1 becomes 5 and 7 becomes 1. The switch therefore
            // only sees 1 to 5, and the default branch is not reached.
            while (count < 0)
                count += 6;
            count %= 6;

            if (count == 0)
                return toRotate;

            toRotate -= rotationCenter;

            int a, b;
            NonOrthoCoordinates result;
            // Case k equals applying the case-1 map k times; case 3 negates both axes. Example:
            // count 1 maps (1,-1), which is Hex (0,-1), to (1,0), which is Hex (1,-1), the
            // NorthEast neighbour of the origin per Hex.GetNeighbour.
            switch (count)
            {
                // Nord -> Nordwest (-Ost -> -Süd)
                case 1:
                    a = -toRotate.Y;
                    b = toRotate.X + toRotate.Y;
                    break;
                // Nord -> Südwest (-Ost)
                case 2:
                    a = -toRotate.X - toRotate.Y;  
                    b = toRotate.X;
                    break;
                // Nord -> Süd
                case 3:
                    a = -toRotate.X;
                    b = -toRotate.Y;
                    break;
                // Nord -> Südost (West)
                case 4:
                    a = toRotate.Y;
                    b = -toRotate.X - toRotate.Y;
                    break;
                // Nord -> Nordost (-Süd)
                case 5:
                    a = toRotate.X + toRotate.Y;
                    b = -toRotate.X;
                    break;
                default:
                    throw new Exception("impossible to get here");
            }
            
            result = new NonOrthoCoordinates(a, b);
            result += rotationCenter;
            return result;
        }

        public static NonOrthoCoordinates operator -(NonOrthoCoordinates p)
        {
            return new NonOrthoCoordinates(-p.X, -p.Y);
        }

        public static NonOrthoCoordinates operator +(NonOrthoCoordinates p1, NonOrthoCoordinates p2)
        {
            return new NonOrthoCoordinates(p1.X + p2.X, p1.Y + p2.Y);
        }

        public static NonOrthoCoordinates operator -(NonOrthoCoordinates p1, NonOrthoCoordinates p2)
        {
            return new NonOrthoCoordinates(p1.X - p2.X, p1.Y - p2.Y);
        }

        public static bool operator ==(NonOrthoCoordinates a, NonOrthoCoordinates b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(NonOrthoCoordinates a, NonOrthoCoordinates b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public bool Equals(NonOrthoCoordinates other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        public override bool Equals(Object __other)
        {
            return (__other is NonOrthoCoordinates && this == (NonOrthoCoordinates)__other);
        }

        public override int GetHashCode()
        {
            return this.X ^ this.Y;
        }
    }
}
