using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Grounds;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Layers;

namespace GalsaNia.BW.Game.Core
{
	/// <summary>
	/// The game's hex map: the layers that lie on it (grounds, streets, triggers, units,
	/// navigation, map objects), the teams' visibility and the highlights shown on it.
	/// </summary>
	public class Map
	{
		private readonly AreaChangeTrackerList _layers = new AreaChangeTrackerList();

		public Map(GroundDefinitions groundDefs, StreetDefinitions streetDefs, GameProcessor processor)
		{
			Grounds = new HexFieldMap(groundDefs);
			Streets = new StreetLayer(streetDefs);
			Trigger = new TriggerLayer(processor);
			Units = new UnitLayer(Trigger);
			Navigation = new NavLayer();
			MapObjectLayer = new MapObjectLayer();
			Visibility = new VisibilityLayerCollection(Grounds, Trigger, processor);
			Highlights = new HighlightManager(processor);

			_layers.Add(Grounds);
			_layers.Add(Streets);
			_layers.Add(Trigger);
			_layers.Add(Units);
			_layers.Add(Navigation);
			_layers.Add(MapObjectLayer);
		}

		public event EventHandler OnMapLoaded;

		public event EventHandler<HexEventArgs> HexSelected;

		public event EventHandler<HexEventArgs> HexHovered;

		public event EventHandler<HexEventArgs> HexFocused;

		public HexFieldMap Grounds { get; private set; }

		public StreetLayer Streets { get; private set; }

		public TriggerLayer Trigger { get; private set; }

		public UnitLayer Units { get; private set; }

		public NavLayer Navigation { get; private set; }

		public MapObjectLayer MapObjectLayer { get; private set; }

		public VisibilityLayerCollection Visibility { get; private set; }

		public HighlightManager Highlights { get; private set; }

		public int Width
		{
			get { return Grounds.Width; }
		}

		public int Height
		{
			get { return Grounds.Height; }
		}

		/// <summary>
		/// Every hex of the map, row by row.
		/// </summary>
		public IEnumerable<Hex> Hexes
		{
			get { return Grounds.Keys; }
		}

		/// <summary>
		/// Resizes every layer; their contents are lost.
		/// </summary>
		public void SetSize(int width, int height)
		{
			Grounds.SetSize(width, height);
			Streets.SetSize(width, height);
			Trigger.SetSize(width, height);
			Units.SetSize(width, height);
			Navigation.SetSize(width, height);
			MapObjectLayer.SetSize(width, height);
			Visibility.SetSize(width, height);
		}

		/// <summary>
		/// Holds the visibility notifications until EndLoad.
		/// </summary>
		public void BeginLoad()
		{
			Visibility.BlockBroadcasting = true;
		}

		/// <summary>
		/// Reports the whole load at once: the changed areas, then OnMapLoaded.
		/// </summary>
		public void EndLoad()
		{
			Visibility.BlockBroadcasting = false;
			BroadcastChanges();
			if (OnMapLoaded != null)
			{
				OnMapLoaded(this, EventArgs.Empty);
			}
		}

		public void BroadcastChanges()
		{
			foreach (var layer in _layers)
			{
				layer.BroadcastChanges();
			}
		}

		public void SelectHex(Hex? hex)
		{
			Raise(HexSelected, hex);
		}

		public void HoverHex(Hex? hex)
		{
			Raise(HexHovered, hex);
		}

		public void FocusField(Hex hex)
		{
			Raise(HexFocused, hex);
		}

		private void Raise(EventHandler<HexEventArgs> handler, Hex? hex)
		{
			if (handler != null && hex.HasValue)
			{
				handler(this, new HexEventArgs(hex.Value));
			}
		}
	}
}
