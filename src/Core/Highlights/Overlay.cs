/*
 * Groups highlight sets under one owner so they can be removed together. Every Add builds a
 * HighlightSet with the given color, records it locally, registers it with the HighlightManager
 * and returns it for a later Remove. Remove and Clear destroy sets through the manager and drop
 * them from the local list, touching only sets this overlay added.
 */
using System;
using System.Collections.Generic;
using Pixelpracht.Drawing;

namespace GalsaNia.BW.Game.Core.Highlights
{
	public class Overlay
    {
		public Overlay(HighlightManager manager)
		{
			this._manager = manager;
		}

		protected HighlightManager Manager
		{
			get
			{
				return this._manager;
			}
		}

		public HighlightSet Add(Hex hex, HighlightType type)
		{
			// Overloads without a color use opaque white.
			return this.Add(hex, type, new Color(1.0, 1.0, 1.0, 1.0));
		}

		public HighlightSet Add(Hex hex, HighlightType type, Color color)
        {
			HighlightSet highlightSet = new HighlightSet(hex, type);
			highlightSet.color = color;
			this._sets.Add(highlightSet);
			this._manager.AddHighlight(highlightSet);
			return highlightSet;
		}

		public HighlightSet Add(IEnumerable<Hex> hexCollection, HighlightType type, Hex origin)
		{
			return this.Add(hexCollection, type, origin, new Color(1.0, 1.0, 1.0, 1.0));
		}

		public HighlightSet Add(IEnumerable<Hex> hexCollection, HighlightType type, Hex origin, Color color)
        {
			HighlightSet highlightSet = new HighlightSet(origin, hexCollection, type);
			highlightSet.color = color;
			this._sets.Add(highlightSet);
			this._manager.AddHighlight(highlightSet);
			return highlightSet;
		}

		public HighlightSet Add(IEnumerable<HighlightSet.Entry> highlights, HighlightType mainType, Hex origin)
		{
			return this.Add(highlights, mainType, origin, new Color(1.0, 1.0, 1.0, 1.0));
		}

		public HighlightSet Add(IEnumerable<HighlightSet.Entry> highlights, HighlightType mainType, Hex origin, Color color)
        {
			HighlightSet highlightSet = new HighlightSet(origin, highlights, mainType);
			highlightSet.color = color;
			this._sets.Add(highlightSet);
			this._manager.AddHighlight(highlightSet);
			return highlightSet;
		}

		public void Remove(HighlightSet set, HighlightSet.Behavior style = HighlightSet.Behavior.Instant)
		{
			// Only sets created by this overlay's Add may be removed; any other set throws before
			// the manager is touched.
			if (!this._sets.Contains(set))
			{
				throw new Exception("The passed HighlightSet does not belong to this Overlay!");
			}
			this._sets.Remove(set);
			this._manager.DestroyHighlight(set, style);
		}

		public virtual void Clear(HighlightSet.Behavior style = HighlightSet.Behavior.Instant)
		{
			// All sets are destroyed with the same style before the list is emptied in one step.
			foreach (HighlightSet set in this._sets)
			{
				this._manager.DestroyHighlight(set, style);
			}
			this._sets.Clear();
		}

		private HighlightManager _manager;

		/// <summary>
		/// Sets registered with the manager through this overlay, in the order they were added.
		/// </summary>
		private readonly List<HighlightSet> _sets = new List<HighlightSet>();
	}
}
