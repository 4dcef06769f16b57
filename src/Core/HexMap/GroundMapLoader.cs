/*
 * Converts a map's ground and street layers to and from a text grid. Each row is one line, and
 * each cell is written as ground|street followed by a space. LoadMap and SaveMap both use this
 * format, with the layers taken from the Map given at construction.
 */
using System;
using System.IO;
using System.Text;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.HexMap
{
	public class GroundMapLoader : IMapLoader
	{
		private HexFieldMap _grounds;
		private StreetLayer _streets;

		public GroundMapLoader(Map map)
		{
			_grounds = map.Grounds;
			_streets = map.Streets;
		}

		public void LoadMap(IGraphSerializer element)
		{
			LoadLegacyMap(element.Text, _grounds, _streets);
		}

		public static string MapToString(HexFieldMap grounds, StreetLayer streets)
		{
			// Reserves five characters per cell; a cell such as "3|0 " takes four.
			var sb = new StringBuilder(grounds.Height * grounds.Width * 5);
			for (int y = 0; y < grounds.Height; y++)
			{
				for (int x = 0; x < grounds.Width; x++)
				{
					sb.Append(grounds.GetData(x, y));
					sb.Append('|');
					sb.Append(streets.GetData(x, y));
					sb.Append(' ');
				}
				// No newline follows the last row, so the text ends with the last cell's trailing
				// space.
				if (y != (grounds.Height - 1))
				{
					sb.Append( Environment.NewLine );
				}
			}
			return sb.ToString();
		}

		public void SaveMap(IGraphSerializer element)
		{
			element.Text = MapToString(_grounds, _streets);
		}

		public static void LoadLegacyMap(string data, HexFieldMap grounds, StreetLayer streets)
		{
			var reader = new StringReader(data);
			// Rows and columns are bounded by the layers' current Height and Width, not by the
			// text, so the text must supply at least that many lines and cells.
			for (int y = 0; y < grounds.Height; y++)
			{
				string line;
				line = reader.ReadLine();
				// Each line ends with a space, so Split yields one extra empty item, which the
				// Width-bound loop never reads.
				string[] items = line.Split(' ');
				for (int x = 0; x < grounds.Width; x++)
				{
					string value = items[x];
					var ground = int.Parse(value.Substring(0, value.IndexOf('|')));
					var street = int.Parse(value.Substring(value.IndexOf('|') + 1));
					streets.SetData(x, y, street);
					grounds.SetData(x, y, ground);
				}
			}
		}
	}
}
