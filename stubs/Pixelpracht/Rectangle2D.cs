// Stand-in for the outside geometry library's Rectangle2D: the members the game calls.
using System;

namespace Pixelpracht.Geometry2D
{
	/// <summary>
	/// An axis-aligned rectangle of grid cells. Left, Top, Right and Bottom are all inclusive,
	/// so (x, y, 0, 0) covers one cell.
	/// </summary>
	public struct Rectangle2D
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle2D(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Left { get { return X; } }
		public int Top { get { return Y; } }
		public int Right { get { return X + Width; } }
		public int Bottom { get { return Y + Height; } }
		public int Area { get { return (Width + 1) * (Height + 1); } }

		/// <summary>
		/// Grows the rectangle to hold the cell.
		/// </summary>
		public void Add(int x, int y)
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
		public void Constrain(int minX, int minY, int maxX, int maxY)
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
		public void ApplyMargin(int dx, int dy)
		{
			SetBounds(Left - dx, Top - dy, Right + dx, Bottom + dy);
		}

		public bool Contains(int x, int y)
		{
			return x >= Left && x <= Right && y >= Top && y <= Bottom;
		}

		private void SetBounds(int left, int top, int right, int bottom)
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
