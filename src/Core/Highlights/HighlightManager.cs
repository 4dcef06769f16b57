using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using Pixelpracht.Drawing;

namespace GalsaNia.BW.Game.Core.Highlights
{
	/// <summary>
	/// Holds the highlight sets on the map and tells the renderer when one comes or goes.
	/// </summary>
	public class HighlightManager : IEnumerable<HighlightSet>
	{
		private readonly List<HighlightSet> _sets = new List<HighlightSet>();
		private readonly GameProcessor _processor;

		public HighlightManager(GameProcessor processor)
		{
			_processor = processor;
		}

		public event Action<HighlightSet> OnSetAdded;

		public event Action<HighlightSet, HighlightSet.Behavior> OnSetRemoved;

		public void AddHighlight(HighlightSet set)
		{
			_sets.Add(set);
			if (OnSetAdded != null)
				OnSetAdded(set);
		}

		public void DestroyHighlight(HighlightSet set, HighlightSet.Behavior behavior)
		{
			if (_sets.Remove(set) && OnSetRemoved != null)
				OnSetRemoved(set, behavior);
		}

		/// <summary>
		/// Team 0, and any team without a player, is neutral grey.
		/// </summary>
		public Color GetUnitColor(int team)
		{
			Player player = team == 0 ? null : _processor.GetPlayer(team);
			return player == null ? new Color(0.5, 0.5, 0.5, 1.0) : player.Color;
		}

		public IEnumerator<HighlightSet> GetEnumerator()
		{
			return _sets.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
