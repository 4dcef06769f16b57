/*
 * Keeps one visibility layer per team, built on first request, and picks the current layer from
 * the perspective: the last local human's layer, the active player's layer, or else an all-visible
 * layer. Game processor events drive it: game start picks the local human's layer, each turn start
 * sets the active layer, turn end clears it, and game stop drops all team layers. When these steps
 * change which layer is current, or when the current layer reports a change,
 * CurrentVisiblityChanged fires unless BlockBroadcasting is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Layers
{
	public class VisibilityLayerCollection
	{
		#region Events
		public event EventHandler CurrentVisiblityChanged;
		#endregion

		public enum Perspective
		{
			LastLocalHuman = 0,
			ActivePlayer = 1,
			God = 2
		};

		private Dictionary<int, VisibilityLayer> _layers;
		private int _height;
		private int _width;
		private VisibilityLayer _lastLocalHumanLayer;
		private VisibilityLayer _activeLayer;
		private VisibilityLayer _omniscientLayer;
		private Perspective _perspective;
		private TriggerLayer _triggerLayer;
		private HexFieldMap _groundMap;
		private GameProcessor _processor;
		public bool BlockBroadcasting;

		public Perspective CurrentPerspective
		{
			get
			{
				return _perspective;
			}
			set
			{
				var oldLayer = CurrentLayer;

				_perspective = value;

				if (CurrentLayer != oldLayer)
				{
					FireCurrentVisiblityChanged();
				}
			}
		}

		public int CurrentPerspectiveTeam
		{
			get
			{
				// The omniscient layer isn't stored by team, so it matches no entry, and the null
				// value of the default pair makes this return 0.
				var currentEntry = _layers.FirstOrDefault(entry => entry.Value == CurrentLayer);

				return (currentEntry.Value == null) ? 0 : currentEntry.Key;
			}
		}

		public VisibilityLayer CurrentLayer
		{
			get
			{
				// A perspective whose layer is unset falls through; ActivePlayer between turns,
				// with _activeLayer null, yields the omniscient layer.
				if (_perspective == Perspective.LastLocalHuman && _lastLocalHumanLayer != null)
				{
					return _lastLocalHumanLayer;
				}

				if (_perspective == Perspective.ActivePlayer && _activeLayer != null)
				{
					return _activeLayer;
				}

				if (_omniscientLayer == null)
				{
					// Created on first use at the size last passed to SetSize; Clear leaves it in
					// place.
					_omniscientLayer = new VisibilityLayer(_width, _height, true, true);
				}
				return _omniscientLayer;
			}
		}

		public VisibilityLayer GetLayer(int team)
		{
			if (!_layers.ContainsKey(team))
			{
				return BuildLayer(team);
			}
			else
			{
				return _layers[team];
			}
		}

		public IEnumerable<int> Teams
		{
			get
			{
				return _layers.Keys;
			}
		}

		public VisibilityLayerCollection(
			HexFieldMap groundMap,
			TriggerLayer triggerLayer,
			GameProcessor processor)
		{
			_layers = new Dictionary<int, VisibilityLayer>();
			_groundMap = groundMap;
			_triggerLayer = triggerLayer;

			processor.GameStopped += OnGameStopped;
			processor.GameStarted += OnGameStarted;
			processor.TurnStarted += OnTurnStarted;
			processor.TurnEnded += OnTurnEnded;

			_processor = processor;
		}

		private VisibilityLayer BuildLayer(int team)
		{
			var retLayer = new VisibilityLayer(
				_groundMap,
				_triggerLayer,
				team);

			// New layers take the stored size, so SetSize must come before the first GetLayer for
			// layers to match the map.
			retLayer.SetSize(_width, _height);
			retLayer.OnVisiblityChanged += OnVisiblityChanged;

			_layers.Add(team, retLayer);

			return retLayer;
		}

		private void Clear()
		{
			_activeLayer = null;
			_lastLocalHumanLayer = null;

			foreach (var layer in _layers.Values)
			{
				// Unhooking stops dropped layers from raising the collection's event after a game
				// stops.
				layer.OnVisiblityChanged -= OnVisiblityChanged;
			}

			_layers.Clear();
		}

		private void OnVisiblityChanged(object sender, EventArgs e)
		{
			// Changes in layers that aren't current are ignored.
			if (sender == CurrentLayer)
			{
				FireCurrentVisiblityChanged();
			}
		}

		private void FireCurrentVisiblityChanged()
		{
			if (BlockBroadcasting)
			{
				return;
			}

			if (CurrentVisiblityChanged != null)
			{
				CurrentVisiblityChanged(this, EventArgs.Empty);
			}
		}

		private void OnTurnStarted(object sender, GameProcessorEventArgs e)
		{
			var oldLayer = CurrentLayer;

			_activeLayer = GetLayer(e.Player.Team);

			if (e.Player.PlayerType == PlayerType.LocalHuman)
			{
				_lastLocalHumanLayer = _activeLayer;
			}

			// Compares the layer before and after, so a turn that keeps the same current layer
			// doesn't fire; an example is a LastLocalHuman perspective during an AI turn.
			if (CurrentLayer != oldLayer)
			{
				FireCurrentVisiblityChanged();
			}
		}

		private void OnTurnEnded(object sender, PlayerEventArgs e)
		{
			var oldLayer = CurrentLayer;

			_activeLayer = null;

			if (CurrentLayer != oldLayer)
			{
				FireCurrentVisiblityChanged();
			}
		}

		private void OnGameStarted(object sender, EventArgs e)
		{
			_activeLayer = null;

			var humanPlayer = _processor.GetPlayers().
				FirstOrDefault(p => p.PlayerType == PlayerType.LocalHuman);

			if (humanPlayer != null)
			{
				_lastLocalHumanLayer = GetLayer(humanPlayer.Team);
			}

			// Fires even when the current layer is unchanged.
			FireCurrentVisiblityChanged();
		}

		private void OnGameStopped(object sender, EventArgs e)
		{
			Clear();
		}

		public void SetSize(int width, int height)
		{
			if (_omniscientLayer != null)
			{
				_omniscientLayer.SetSize(width, height);
			}

			foreach (var layer in _layers.Values)
			{
				layer.SetSize(width, height);
			}

			_width = width;
			_height = height;
		}
	}
}
