/*
 * Shows colored markers for visible units and highlighted map objects, one highlight set per team.
 * ShowUnitHighlights clears earlier output and collects entries into unregistered per-team sets in
 * teamHighlightSets. It then passes each set's entries and color to the base Add, which registers
 * the sets actually shown. Clear empties that dictionary as well as the base sets, so each call
 * starts from nothing.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Core.Highlights
{
	public class UnitOverlay : Overlay
    {
		public UnitOverlay(HighlightManager manager, VisibilityLayerCollection visibilityLayers) : base(manager)
		{
			this.teamHighlightSets = new Dictionary<int, HighlightSet>();
			this.visibilityLayers = visibilityLayers;
		}

		public void HighlightUnits()
		{
		}

		public override void Clear(HighlightSet.Behavior style = HighlightSet.Behavior.Instant)
		{
			this.teamHighlightSets.Clear();
			base.Clear(style);
		}

		internal void ShowUnitHighlights(IEnumerable<Units.Unit> units, IEnumerable<MapObject> mapObjects, UnitManagerComponent manager, bool showOnlyAirborne)
        {
			// This must run first: it removes the previous call's sets and empties
			// teamHighlightSets, otherwise entries would pile up across calls.
			this.Clear(HighlightSet.Behavior.Instant);
			VisibilityLayer currentLayer = this.visibilityLayers.CurrentLayer;
			if (!showOnlyAirborne)
			{
				using (IEnumerator<MapObject> enumerator = mapObjects.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
                        MapObject mapObject = enumerator.Current;
						// Map objects go into the team 0 set and are skipped entirely when only
						// airborne units are shown.
						if (mapObject.Template.ShouldBeHighlighted)
						{
                            Hex position = mapObject.Position;
							if (currentLayer[position].Visible)
							{
                                HighlightSet.Entry item = new HighlightSet.Entry(HighlightType.MAPOBJECT, position, SegmentDirection.North, null);
								HighlightSet highlightSetOfTeam = this.GetHighlightSetOfTeam(0, manager);
								highlightSetOfTeam.Entries.Add(item);
							}
						}
					}
				}
			}
			using (IEnumerator<Units.Unit> enumerator2 = units.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
                    Units.Unit unit = enumerator2.Current;
					// A unit is shown only if it is placed on the map, not hidden for the current
					// layer's team, and on a field visible in that layer; in airborne-only mode it
					// must also carry the flying tag.
					if (unit.Placement.IsOnMap)
					{
						if (!unit.IsHiddenFor(currentLayer.Team))
						{
							bool flag = unit.Tags.Contains("flying");
                            Hex position2 = unit.Placement.Position;
							if (currentLayer[position2].Visible)
							{
								if (!showOnlyAirborne || flag)
								{
                                    HighlightSet.Entry entry = new HighlightSet.Entry(HighlightType.NEUTRAL, position2, SegmentDirection.North, null);
									// Flying units also carry their name as the entry's icon.
									if (flag)
									{
										entry.IconName = unit.Name;
									}
									HighlightSet highlightSetOfTeam2 = this.GetHighlightSetOfTeam(unit, manager);
									highlightSetOfTeam2.Entries.Add(entry);
								}
							}
						}
					}
				}
			}
			foreach (KeyValuePair<int, HighlightSet> keyValuePair in this.teamHighlightSets)
			{
				this.Add(keyValuePair.Value.Entries, HighlightType.NEUTRAL, Hex.ORIGIN, keyValuePair.Value.color);
			}
		}

		private HighlightSet GetHighlightSetOfTeam(Units.Unit unit, UnitManagerComponent manager)
		{
			int teamId = unit.GetTeam();
			return GetHighlightSetOfTeam(teamId, manager);
		}

		private HighlightSet GetHighlightSetOfTeam(int teamId, UnitManagerComponent manager)
        {
			// Sets are created lazily, one per team id, with the color the manager gives for that
			// team.
			if (teamHighlightSets.ContainsKey(teamId))
				return teamHighlightSets[teamId];

			HighlightSet set = new HighlightSet(Hex.ORIGIN, new Hex[0], HighlightType.NEUTRAL);            
			set.color = Manager.GetUnitColor(teamId);
			teamHighlightSets[teamId] = set;
			return set;
		}

		private Dictionary<int, HighlightSet> teamHighlightSets;

		private VisibilityLayerCollection visibilityLayers;
	}
}
