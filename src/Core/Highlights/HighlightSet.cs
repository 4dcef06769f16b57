using System.Collections.Generic;
using System.Linq;
using Pixelpracht.Drawing;

namespace GalsaNia.BW.Game.Core.Highlights
{
	/// <summary>
	/// A group of highlighted hexes shown and removed together, spreading from Origin.
	/// </summary>
	public class HighlightSet
	{
		/// <summary>
		/// How a set leaves the screen when it is removed.
		/// </summary>
		public enum Behavior
		{
			Instant,
			Shrink,
			Vanish
		}

		/// <summary>
		/// One highlighted hex: its type, the direction it points and an optional unit icon.
		/// </summary>
		public class Entry
		{
			public Entry(HighlightType type, Hex field, SegmentDirection dir, string iconName = null)
			{
				Type = type;
				Field = field;
				Dir = dir;
				IconName = iconName;
			}

			public HighlightType Type { get; private set; }

			public Hex Field { get; private set; }

			public SegmentDirection Dir { get; private set; }

			public string IconName { get; set; }
		}

		public Color color;

		public HighlightSet(Hex field, HighlightType type)
			: this(field, new[] { field }, type)
		{
		}

		public HighlightSet(Hex origin, IEnumerable<Hex> fields, HighlightType type)
			: this(origin, fields.Select(f => new Entry(type, f, SegmentDirection.North)), type)
		{
		}

		public HighlightSet(Hex origin, IEnumerable<Entry> entries, HighlightType type)
		{
			Origin = origin;
			Type = type;
			Entries = entries.ToList();
		}

		public HighlightType Type { get; private set; }

		public Hex Origin { get; private set; }

		public List<Entry> Entries { get; private set; }

		public IEnumerable<Hex> Fields
		{
			get { return Entries.Select(e => e.Field); }
		}
	}
}
