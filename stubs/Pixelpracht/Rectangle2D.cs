// Stand-in for the outside geometry library's Rectangle2D: the members the game calls.
using System;

namespace Pixelpracht.Geometry2D
{
	/// <summary>
	/// An axis-aligned rectangle over grid cells. Left, Top, Right and Bottom are all inclusive,
	/// so (x, y, 0, 0) covers one cell.
	/// </summary>
	public struct Rectangle2D
	{
		public double X;
		public double Y;
		public double Width;
		public double Height;

		public Rectangle2D(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double Left { get { return X; } }
		public double Top { get { return Y; } }
		public double Right { get { return X + Width; } }
		public double Bottom { get { return Y + Height; } }
		public double Area { get { return (Width + 1) * (Height + 1); } }

		/// <summary>
		/// Grows the rectangle to hold the cell.
		/// </summary>
		public void Add(double x, double y)
		{
			SetBounds(Math.Min(Left, x), Math.Min(Top, y), Math.Max(Right, x), Math.Max(Bottom, y));
		}

		/// <summary>
		/// Grows the rectangle to the union of both.
		/// </summary>
		public void Add(Rectangle2D other)
		{
			SetBounds(Math.Min(Left, other.Left), Math.Min(Top, other.Top), Math.Max(Right, other.Right), Math.Max(Bottom, other.Bottom));
		}

		/// <summary>
		/// Clips the rectangle to the given inclusive bounds.
		/// </summary>
		public void Constrain(double minX, double minY, double maxX, double maxY)
		{
			SetBounds(Math.Max(Left, minX), Math.Max(Top, minY), Math.Min(Right, maxX), Math.Min(Bottom, maxY));
		}

		/// <summary>
		/// Intersects the rectangle with the other.
		/// </summary>
		public void Constrain(Rectangle2D other)
		{
			Constrain(other.Left, other.Top, other.Right, other.Bottom);
		}

		/// <summary>
		/// Moves each side outwards by the margin; a negative margin shrinks.
		/// </summary>
		public void ApplyMargin(double dx, double dy)
		{
			SetBounds(Left - dx, Top - dy, Right + dx, Bottom + dy);
		}

		public bool Contains(double x, double y)
		{
			return x >= Left && x <= Right && y >= Top && y <= Bottom;
		}

		private void SetBounds(double left, double top, double right, double bottom)
		{
			X = left;
			Y = top;
			Width = right - left;
			Height = bottom - top;
		}

		public override string ToString()
		{
			return string.Format("[{0},{1} {2}x{3}]", X, Y, Width, Height);
		}
	}
}
