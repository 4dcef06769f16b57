/*
 * Plain data holder for an achievement stat with id, name, cat_id and a hidden flag.
 */
using System;

namespace GalsaNia.BW.Game.Core.Achievements
{
	public class Stat
	{
		public int id;
		public String name;
		public int cat_id;
		public bool hidden;
	}



}
