/*
 * Plain data holder pairing a numeric id with a name; it has no methods or validation, so both
 * fields start at their defaults.
 */
namespace GalsaNia.BW.Game.Core.Achievements
{
	using System;
	
	using GalsaNia.BW.Game.Core;
	using GalsaNia.BW.Game.Core.Game;
	using GalsaNia.BW.Game.Core.Resources;
	using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Core.Units;
	using GalsaNia.BW.Game.Core.Utils;
	
	using Pixelpracht.Geometry2D;
	
	using UnityEngine;

	public class Category
	{
		public Int32 id;
		public String name;
	}
}
