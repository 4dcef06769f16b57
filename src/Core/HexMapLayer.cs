/*
 * Query layer over a width-by-height grid of integer field types stored row by row in _rawData,
 * where the value for (x, y) sits at index y * width + x. It finds fields of given types and lists
 * the six neighbours of a hex with the direction to each. It combines the two to list the edge
 * segments where one type meets another. Neighbour offsets depend on whether a hex IsHigh: for a
 * high hex NorthEast and NorthWest lie one row up, and for a low hex SouthEast and SouthWest lie
 * one row down.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core
{
	public class HexMapLayer : HexMap<int>, System.Collections.Generic.IEnumerable<HexField>
	{
		#region select
		/// <summary>
		/// Walks column by column, so results come in x-major order, unlike the row-by-row order of
		/// GetFieldsOfType and the enumerator.
		/// </summary>
		public virtual IEnumerable<Hex> Select(int value)
		{
			for (int x = 0; x < Width; ++x)
			{
				for (int y = 0; y < Height; ++y)
				{
					// For a width of 5, (2, 3) reads index 3 * 5 + 2 = 17.
					if (_rawData[y * _width + x] == value)
					{
						yield return new Hex(x, y);
					}
				}
			}
		}
		
		public HexField GetField(int x, int y)
		{
			return new HexField(x, y, GetData(x, y));
		}

		public int GetFieldType(int x, int y)
		{
			return GetData(x, y);
		}

		public IEnumerable<HexField> GetFieldsOfType(int fieldType)
		{
			// Advancing one index per cell works because the loops visit cells in the same
			// row-by-row order they are stored in.
			var nextFieldIndex = 0;

			for (var currentY = 0; currentY < _height; ++currentY)
			{
				for (var currentX = 0; currentX < _width; ++currentX)
				{
					if (_rawData[nextFieldIndex++] == fieldType)
					{
						yield return new HexField(currentX, currentY, fieldType);
					}
				}
			}
		}

		public IEnumerable<HexField> GetFieldsOfTypes(int[] fieldTypes)
		{
			var nextFieldIndex = 0;

			for (var currentY = 0; currentY < _height; ++currentY)
			{
				for (var currentX = 0; currentX < _width; ++currentX)
				{
					var rawType = _rawData[nextFieldIndex++];

					foreach (var fieldType in fieldTypes)
					{
						if (rawType == fieldType)
						{
							yield return new HexField(currentX, currentY, fieldType);
							// Stops at the first match, so a field is yielded once with that
							// matching type even if fieldTypes lists a type twice.
							break;
						}
					}
				}
			}
		}

		public IEnumerable<HexField> GetFieldsOfType(int fieldType, Pixelpracht.Geometry2D.Rectangle2D region)
		{
			HexField field = new HexField(0, 0, fieldType);

			// The region is constrained to the map's bounds before indexing, and both loops
			// include their end coordinates Bottom and Right.
			region.Constrain(0, 0, _width - 1, _height - 1);

			for (var currentY = (int)region.Y; currentY <= region.Bottom; ++currentY)
			{
				for (var currentX = (int)region.Left; currentX <= region.Right; ++currentX)
				{
					if (_rawData[currentY * _width + currentX] == fieldType)
					{
						// One HexField value is reused, and only its coordinates are updated
						// before each yield.
						field.Y = currentY;
						field.X = currentX;

						yield return field;
					}
				}
			}
		}

		/// <summary>
		/// Yields a segment on the inner field for each neighbour whose type is in outerType, so a
		/// field that borders several such neighbours gives several segments.
		/// </summary>
		public IEnumerable<HexSegment> GetEdgeSegments(int[] innerType, int[] outerType)
		{
			foreach (HexField field in GetFieldsOfTypes(innerType))
			{
				foreach (HexField neighbour in GetNeighbours(field))
				{
					if (outerType.Contains(neighbour.Type))
					{
						yield return new HexSegment(field.X, field.Y, neighbour.Dir);
					}
				}
			}
		}
		/// <summary>
		/// Single-type form of the method above, using the direct-index neighbour scan.
		/// </summary>
		public IEnumerable<HexSegment> GetEdgeSegments(int innerType, int outerType)
		{
			foreach (HexField field in GetFieldsOfType(innerType))
			{
				foreach (HexField neighbour in GetNeighboursOfType(field, outerType))
				{
					yield return new HexSegment(field.X, field.Y, neighbour.Dir);
				}
			}
		}

		/// <summary>
		/// Reads the type at (x, y) with no bounds check, so callers test the coordinates first.
		/// </summary>
		HexField GetTypedHex(int x, int y, SegmentDirection dir)
		{
			return new HexField(x, y, _rawData[y * _width + x], dir);
		}

		/// <summary>
		/// Yields up to six neighbours in the order North, NorthEast, SouthEast, South, SouthWest,
		/// NorthWest, skipping any that lie off the map; for a high (3, 4) NorthEast is (4, 3), and
		/// for a low (3, 4) it is (4, 4).
		/// </summary>
		public IEnumerable<HexField> GetNeighbours(Hex field)
		{
			var fx = field.X;
			var fy = field.Y;

			if (field.IsHigh)
			{
				// Norden
				if (fy > 0)
				{
					yield return GetTypedHex(fx, fy - 1, SegmentDirection.North);
				}

				//Nordosten
				if (fx + 1 < _width && (fy > 0))
				{
					yield return GetTypedHex(fx + 1, fy - 1, SegmentDirection.NorthEast);
				}

				//Südosten
				if (fx + 1 < _width)
				{
					yield return GetTypedHex(fx + 1, fy, SegmentDirection.SouthEast);
				}

				//Süden
				if (fy + 1 < _height)
				{
					yield return GetTypedHex(fx, fy + 1, SegmentDirection.South);
				}

				//Südwesten
				if (fx - 1 >= 0)
				{
					yield return GetTypedHex(fx - 1, fy, SegmentDirection.SouthWest);
				}

				//Nordwesten
				if (fx - 1 >= 0 && fy > 0)
				{
					yield return GetTypedHex(fx - 1, fy - 1, SegmentDirection.NorthWest);
				}
			}
			else
			{
				// Norden
				if (fy > 0)
				{
					yield return GetTypedHex(fx, fy - 1, SegmentDirection.North);
				}

				//Nordosten
				if (fx + 1 < _width)
				{
					yield return GetTypedHex(fx + 1, fy, SegmentDirection.NorthEast);
				}

				//Südosten
				if (fx + 1 < _width && fy + 1 < _height)
				{
					yield return GetTypedHex(fx + 1, fy + 1, SegmentDirection.SouthEast);
				}

				//Süden
				if (fy + 1 < _height)
				{
					yield return GetTypedHex(fx, fy + 1, SegmentDirection.South);
				}

				//Südwesten
				if (fx - 1 >= 0 && fy + 1 < _height)
				{
					yield return GetTypedHex(fx - 1, fy + 1, SegmentDirection.SouthWest);
				}

				//Nordwesten
				if (fx - 1 >= 0)
				{
					yield return GetTypedHex(fx - 1, fy, SegmentDirection.NorthWest);
				}
			}
		}

		/// <summary>
		/// Single-direction form of GetNeighbours using the same offsets; for a low (3, 4),
		/// SouthWest gives (2, 5).
		/// </summary>
		public bool GetNeighbour(Hex field, SegmentDirection direction, out HexField neighbour)
		{
			int x = field.X;
			int y = field.Y;

			// A direction outside the six cases leaves x and y unchanged, so the field itself
			// comes back as its own neighbour.
			switch (direction)
			{
				case SegmentDirection.North:
					--y;
					break;

				case SegmentDirection.NorthEast:
					++x;
					if (field.IsHigh)
					{
						--y;
					}
					break;

				case SegmentDirection.SouthEast:
					++x;
					if (field.IsLow)
					{
						++y;
					}
					break;

				case SegmentDirection.South:
					++y;
					break;

				case SegmentDirection.SouthWest:
					--x;
					if (field.IsLow)
					{
						++y;
					}
					break;

				case SegmentDirection.NorthWest:
					--x;
					if (field.IsHigh)
					{
						--y;
					}
					break;
			}

			if (x >= 0 && x < _width && y >= 0 && y < _height)
			{
				neighbour = new HexField(x, y, _rawData[y * _width + x], direction);
				return true;
			}
			else
			{
				// Off the map it returns false, and neighbour carries the computed coordinates,
				// the source field's own type and direction None.
				neighbour = new HexField(x, y, this[field], SegmentDirection.None);
				return false;
			}
		}
		 
		/// <summary>
		/// Uses the same offsets and order as GetNeighbours, but checks the type directly in
		/// _rawData and yields only neighbours of the given type.
		/// </summary>
		internal IEnumerable<HexField> GetNeighboursOfType(Hex field, int type)
		{
			var fx = field.X;
			var fy = field.Y;
			
			if (field.IsHigh)
			{
				// Norden
				if (fy > 0 && _rawData[(fy-1) * _width + fx] == type)
				{
					yield return new HexField(fx, fy - 1, type, SegmentDirection.North);
				}
				
				//Nordosten
				if (fx + 1 < _width && fy > 0 && _rawData[(fy - 1) * _width + fx + 1] == type)	
				{
					yield return new HexField(fx + 1, fy - 1, type, SegmentDirection.NorthEast);
				}
				
				//Südosten
				if (fx + 1 < _width && _rawData[fy * _width + fx + 1] == type)	
				{
					yield return new HexField(fx + 1, fy, type, SegmentDirection.SouthEast);
				}
					
				//Süden
				if (fy + 1 < _height && _rawData[(fy + 1) * _width + fx] == type)	
				{
					yield return new HexField(fx, fy + 1, type, SegmentDirection.South);
				}
					
				//Südwesten
				if (fx - 1 >= 0 && _rawData[fy * _width + fx - 1] == type)	
				{
					yield return new HexField(fx - 1, fy, type, SegmentDirection.SouthWest);
				}
					
				//Nordwesten
				if (fx - 1 >= 0 && fy > 0 && _rawData[(fy - 1) * _width + fx - 1] == type)	
				{
					yield return new HexField(fx - 1, fy - 1, type, SegmentDirection.NorthWest);
				}
			}
			else
			{
				// Norden
				if (fy > 0 && _rawData[(fy-1) * _width + fx] == type)
				{
					yield return new HexField(fx, fy - 1, type, SegmentDirection.North);
				}
				
				//Nordosten
				if (fx + 1 < _width  && _rawData[(fy) * _width + fx+1] == type)	
				{
					yield return new HexField(fx + 1, fy, type, SegmentDirection.NorthEast);
				}
				
				//Südosten
				if (fx + 1 < _width && fy + 1 < _height && _rawData[(fy + 1) * _width + fx + 1] == type)	
				{
					yield return new HexField(fx + 1, fy + 1, type, SegmentDirection.SouthEast);
				}
					
				//Süden
				if (fy + 1 < _height && _rawData[(fy + 1) * _width + fx] == type)	
				{
					yield return new HexField(fx, fy + 1, type, SegmentDirection.South);
				}
					
				//Südwesten
				if (fx - 1 >= 0 && fy + 1 < _height && _rawData[(fy + 1) * _width + fx - 1] == type)	
				{
					yield return new HexField(fx - 1, fy + 1, type, SegmentDirection.SouthWest);
				}
				
				//Nordwesten
				if (fx - 1 >= 0 && _rawData[(fy) * _width + fx - 1] == type)	
				{
					yield return new HexField(fx - 1, fy, type, SegmentDirection.NorthWest);
				}
			}
		}
		#endregion

		#region IEnumerable<HexField> Members
		public IEnumerator<HexField> GetEnumerator()
		{
			// Enumerates every cell row by row, pairing each with its type.
			int rawIndex = 0;

			for (int row = 0; row < _height; ++row)
			{
				for (int col = 0; col < _width; ++col)
				{
					yield return new HexField(col, row, _rawData[rawIndex++]);
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
