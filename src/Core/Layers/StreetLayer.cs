using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Grounds;

namespace GalsaNia.BW.Game.Core.Layers
{
	/// <summary>
	/// contains id for streethexes
	/// </summary>
	public class StreetLayer : HexMapLayer
	{
		private StreetDefinitions _streetDefs;

		public StreetDefinitions StreetDefintions
		{
			get { return _streetDefs; }
		}

		public StreetLayer(StreetDefinitions streetDefinitions)
		{
			_streetDefs = streetDefinitions;
		}

		/// <summary>
		/// returns a list of all hexes containing street
		/// </summary>
		public List<Hex> GetStreetHexes()
		{
			// Any id above zero counts as street; columns are scanned first, so hexes come out
			// ordered by x.
			var retList = new List<Hex>();

			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					if (this[x,y] > 0)
					{
						retList.Add(new Hex(x,y));						
					}
				}
			}
			return retList;
		}

		/// <summary>
		/// returns a list of all hexes containing street with the given id
		/// </summary>
		public List<Hex> GetStreetHexes(int streetId)
		{
			var retList = new List<Hex>();

			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					if (this[x, y] == streetId)
					{
						retList.Add(new Hex(x, y));
					}
				}
			}
			return retList;
		}

		/// <summary>
		/// returns the flags for this specific hex.
		/// Each flag depends if area in spec. direction (0..n) shares the same link group, otherwise the flag is fals.
		/// 
		/// This function is used to create the result for the street rendering. each hexfield can contain up to 6 street
		/// tiles.
		/// </summary>
		public int GetFlags(Hex field)
		{
			// Bit i is set when the neighbour in direction (SegmentDirection)i holds a street of
			// the same link group, giving 0 to 63. For example, matches in directions 0 and 3 give
			// 1 + 8 = 9.
			int streetId = this[field];
			var streetDef = _streetDefs.GetEntry(streetId);
			int linkGroupId = streetDef.LinkGroupId;
			int neighbourStreetId;
			int retVal = 0;

			// Relies on the six directions having enum values 0 to 5.
			for (int i = 0; i < 6; i++)
			{
				var neighbourField = field.GetNeighbour((SegmentDirection)i);
				neighbourStreetId = this[neighbourField];

				// Ids of zero or less are never looked up, so empty neighbours never set a bit.
				if (neighbourStreetId > 0 &&
					_streetDefs.GetEntry(neighbourStreetId).LinkGroupId == linkGroupId)
				{
					retVal |= (1 << i);
				}
			}
			return retVal;
		}
	}
}
