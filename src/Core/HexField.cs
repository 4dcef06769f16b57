/*
 * Value type for one map field: column X, row Y, an integer Type and a segment direction. It
 * converts implicitly to Hex by dropping Type and Dir.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core
{
	public struct HexField
    {
		public static implicit operator Hex(HexField field)
		{
			return new Hex(field.X, field.Y);
		}

		public static SegmentDirection NextCCW(SegmentDirection dir)
        {
			// Adding 5 modulo 6 steps one back among six directions without going negative: 0
			// becomes 5, and 3 becomes 2.
			int num = ((int)dir + 5) % 6;
			return (SegmentDirection)num;
		}

		public static SegmentDirection NextCW(SegmentDirection dir)
        {
			int num = ((int)dir + 1) % 6;
			return (SegmentDirection)num;
		}

		public bool IsLow
		{
			get
			{
				// Odd columns count as low and even ones as high; for example, X = 3 is low and X
				// = 4 is high.
				return this.X % 2 == 1;
			}
		}

		public bool IsHigh
		{
			get
			{
				return this.X % 2 == 0;
			}
		}

		public HexField(int x, int y, int type = 0, SegmentDirection dir = SegmentDirection.North)
		{
			this.X = x;
			this.Y = y;
			this.Type = type;
			this.Dir = dir;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[",
				this.X,
				",",
				this.Y,
				"] = ",
				this.Type
			});
		}

		public int X;

		public int Y;

		public int Type;

		public SegmentDirection Dir;

		public static List<int> WATER_TYPE_IDS = new List<int>(new int[]
		{
			5,
			10,
			15,
			20,
			25
		});
	}
}
