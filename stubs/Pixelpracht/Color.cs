// Stand-in for the outside drawing library's Color: the members the game calls.
using System;
using System.Globalization;

namespace Pixelpracht.Drawing
{
	/// <summary>
	/// An RGBA colour with channels from 0 to 1, readable as bytes and as hue, saturation and
	/// brightness.
	/// </summary>
	public struct Color
	{
		public double Red;
		public double Green;
		public double Blue;
		public double Alpha;

		public Color(double r, double g, double b, double a)
		{
			Red = r;
			Green = g;
			Blue = b;
			Alpha = a;
		}

		/// <summary>
		/// From a packed 0xAARRGGBB value.
		/// </summary>
		public Color(uint argb)
			: this(((argb >> 16) & 0xFF) / 255.0, ((argb >> 8) & 0xFF) / 255.0, (argb & 0xFF) / 255.0, ((argb >> 24) & 0xFF) / 255.0)
		{
		}

		public Color(Color other)
			: this(other.Red, other.Green, other.Blue, other.Alpha)
		{
		}

		public byte RedByte { get { return ToByte(Red); } set { Red = value / 255.0; } }
		public byte GreenByte { get { return ToByte(Green); } set { Green = value / 255.0; } }
		public byte BlueByte { get { return ToByte(Blue); } set { Blue = value / 255.0; } }

		public double Saturation
		{
			get
			{
				double max = Math.Max(Red, Math.Max(Green, Blue));
				return max <= 0 ? 0 : (max - Math.Min(Red, Math.Min(Green, Blue))) / max;
			}
			set { SetHsb(Hue, value, Brighness); }
		}

		public double Brighness
		{
			get { return Math.Max(Red, Math.Max(Green, Blue)); }
			set { SetHsb(Hue, Saturation, value); }
		}

		/// <summary>
		/// Hue in degrees, 0 to 360.
		/// </summary>
		private double Hue
		{
			get
			{
				double max = Math.Max(Red, Math.Max(Green, Blue));
				double delta = max - Math.Min(Red, Math.Min(Green, Blue));
				if (delta <= 0)
					return 0;
				double h;
				if (max == Red)
					h = (Green - Blue) / delta;
				else if (max == Green)
					h = 2 + (Blue - Red) / delta;
				else
					h = 4 + (Red - Green) / delta;
				h *= 60;
				return h < 0 ? h + 360 : h;
			}
		}

		private void SetHsb(double hue, double saturation, double brightness)
		{
			saturation = Math.Clamp(saturation, 0, 1);
			brightness = Math.Clamp(brightness, 0, 1);
			double sector = (hue / 60) % 6;
			double f = sector - Math.Floor(sector);
			double p = brightness * (1 - saturation);
			double q = brightness * (1 - saturation * f);
			double t = brightness * (1 - saturation * (1 - f));
			switch ((int)Math.Floor(sector))
			{
				case 0: Red = brightness; Green = t; Blue = p; break;
				case 1: Red = q; Green = brightness; Blue = p; break;
				case 2: Red = p; Green = brightness; Blue = t; break;
				case 3: Red = p; Green = q; Blue = brightness; break;
				case 4: Red = t; Green = p; Blue = brightness; break;
				default: Red = brightness; Green = p; Blue = q; break;
			}
		}

		/// <summary>
		/// "#RRGGBBAA".
		/// </summary>
		public string ToHexString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", RedByte, GreenByte, BlueByte, ToByte(Alpha));
		}

		/// <summary>
		/// Reads "#RRGGBB" or "#RRGGBBAA", with or without the '#'.
		/// </summary>
		public static Color FromHexString(string hex)
		{
			hex = hex.Trim().TrimStart('#');
			Func<int, double> channel = i => byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255.0;
			return new Color(channel(0), channel(2), channel(4), hex.Length >= 8 ? channel(6) : 1.0);
		}

		private static byte ToByte(double value)
		{
			return (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
		}
	}
}
