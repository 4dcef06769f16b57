/*
 * Builds and owns the managers of one running game and drives its load, start, update and leave
 * cycle. The constructor creates the registry, dispatcher and processor first, then the map, map
 * objects, units and the rest, handing each the pieces built before it. It then registers the
 * processor and itself, and installs the default trigger event loaders and action definitions.
 * StartGame loads the map state, optionally reseeds, replaces the players and starts the
 * processor. Update runs the AI and then dispatches orders, and Leave stops the processor and
 * empties the managers. Map contents are read and written through loaders keyed by child element
 * name.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.AI;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Missions.Abilities;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Game
{
	public class GameInstance : IRegistryEntry
	{
		public readonly ObjectRegistry Registry;
		public readonly RandomGenerator Random;
		public readonly Mission Mission;
		private MapTranslationManager _mapTranslationManager;
		public readonly DialogManager Dialogs;
		/// <summary>
		/// Keys are child element names in a map state node. AddMapLoader replaces any loader
		/// already registered under the same name.
		/// </summary>
		private Dictionary<string, IMapLoader> mapLoaders = new Dictionary<string, IMapLoader>();
		private readonly LoaderCollection<Triggers.Action> _actionLoaders;
		private readonly LoaderCollection<TriggerEvent> _eventLoaders;
		public readonly VariablesManager Variables;

		public UnitManager Units
		{
			get;
			private set;
		}
		
		public MapObjectManager MapObjects
		{
			get;
			private set;
		}
		
		public Map Map
		{
			get;
			private set;
		}
		
		public GameProcessor Processor
		{
			get;
			set;
		}
		
		public OrderDispatcher OrderDispatcher
		{
			get;
			set;
		}
		
		public GameLog GameLog
		{
			get;
			set;
		}

		public AiManager Ai
		{
			get;
			set;
		}
		
		public PlayerAbilities Abilities
		{
			get;
			private set;
		}

		public TriggerManager Triggers
		{
			get;
			private set;
		}

		public GameInstance(ManifestData data)
		{
			Random = new RandomGenerator();
			Registry = new ObjectRegistry();
			OrderDispatcher = new OrderDispatcher(Registry);
			Processor = new GameProcessor(this);
			
			// Order matters here: each manager receives ones built above it, for example Units
			// needs Map, MapObjects, Registry, Random and OrderDispatcher. Moving a line above its
			// dependencies would pass null.
			Map = new Map(data.GroundDefs, data.StreetDefs, Processor);
			MapObjects = new MapObjectManager(data.MapObjectTemplates, Processor, Map);
			Units = new UnitManager(data.UnitTemplates, data.UnitUpgradeTemplates, Processor, Map, Registry, Random, MapObjects, OrderDispatcher);
			GameLog = new GameLog(Processor, Units);
			Mission = new Mission(Processor, Units);
			Dialogs = new DialogManager();
			Triggers = new TriggerManager(this);
			Variables = new VariablesManager();
			
			Ai = new AiManager(this);
			Abilities = new PlayerAbilities(this);

			Registry.Register(Processor);
			Registry.Register(this);

			_actionLoaders = new LoaderCollection<Triggers.Action>();
			_eventLoaders = new LoaderCollection<TriggerEvent>();
			
			// add default event loaders
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitEnteredEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitLeftEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitChangedTeamEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.FieldDiscoveredEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitDiedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.TurnStartedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.SquadPatrolEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.AllDestroyedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.VariableChangedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitFoughtEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.OnUnitLevelUpEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.HasUnitEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.NamedEventEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitSelectedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitLoadedEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.UnitProximityEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.AllTriggeredTriggerEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.OneTriggeredEventLoader());
			_eventLoaders.AddLoader(new Triggers.Implementation.Triggers.CountEventTriggerEventLoader());
		
			// register action definitions
			ActionFactory.RegisterWithGame(this);
		}

		public void Update(float deltaTime)
		{
			Ai.Update();
			OrderDispatcher.Dispatch(deltaTime);
		}
		
		public void AddMapLoader(string elementName, IMapLoader loader)
		{
			mapLoaders[elementName] = loader;
		}
		
		public LoaderCollection<Triggers.Action> ActionLoaders
		{
			get
			{
				return _actionLoaders;
			}
		}
		
		public LoaderCollection<TriggerEvent> EventLoaders
		{
			get
			{
				return _eventLoaders;
			}
		}

		public void LoadMapState(IGraphSerializer mapstate)
		{
			Map.BeginLoad();
			// A missing width or height reads as 0, giving an empty map before the children are
			// loaded.
			int width = mapstate.GetAttribute("width", 0);
			int height = mapstate.GetAttribute("height", 0);
			Map.SetSize(width, height);
			// Children whose names have no registered loader are skipped. The others are loaded in
			// document order between BeginLoad and EndLoad.
			foreach (IGraphSerializer child in mapstate.GetChildNodes("*")) 
			{
				string name = child.Name;
				if (mapLoaders.ContainsKey(name)) 
				{
					mapLoaders[name].LoadMap(child);
				}
			}
			Map.EndLoad();
		}
		
		public int GetStateHash()
		{
			return 2;
		}
		
		/// <summary>
		/// Removes the first span running from begin through the next end, inclusive. For
		/// "a&lt;x&gt;b&lt;/x&gt;c" with "&lt;x&gt;" and "&lt;/x&gt;": posBegin is 1, end is found
		/// at 5, len is 5-1+4=8, and the result is "ac".
		/// </summary>
		private string Snip(string data, string begin, string end)
		{
			int posBegin = data.IndexOf(begin);
			int len = data.IndexOf(end, posBegin) - posBegin + end.Length;
			return data.Remove(posBegin, len);
		}


		public void SaveMapState(IGraphSerializer data)
		{
			data.SetAttribute("width", Map.Width);
			data.SetAttribute("height", Map.Height);
			// Writes one child per registered loader, named by its key, in the dictionary's
			// enumeration order.
			foreach (string idName in mapLoaders.Keys) 
			{
				IGraphSerializer ser_child = data.CreateChildNode(idName);
				mapLoaders[idName].SaveMap(ser_child);
			}
		}
		
		public void SaveGamestate(IGraphSerializer gameStateNode)
		{
			// The map is nested under a "map" child. LoadGamestate reads that same child and then
			// calls StartAfterLoad rather than Start.
			SaveMapState(gameStateNode.CreateChildNode("map"));
		}

		public void LoadGamestate(IGraphSerializer gameStateNode)
		{
			LoadMapState(gameStateNode.GetChildNode("map"));
			Processor.StartAfterLoad();
		}

		/// <summary>
		/// Unlike LoadGamestate, this expects the map state node itself rather than a node wrapping
		/// a "map" child.
		/// </summary>
		public void StartGame(IGraphSerializer gameState, IEnumerable<Player> players, uint seed = 0)
		{
			LoadMapState(gameState);

			// A seed of 0, the default, leaves the generator as constructed. Any other value
			// reseeds it before the players are added.
			if (seed != 0)
				Random.Reseed(seed, 42);

			// Clearing first means repeated StartGame calls replace the players instead of adding
			// to them.
			Processor.ClearPlayers();

			foreach (Player player in players) 
			{
				Processor.AddPlayer(player);
				Logger.Log("Add \"" + player.Name + "\" of type \"" + player.PlayerType + "\" in team " + player.Team + " with color " + player.Color.ToHexString(), LogLevel.Log);
			}

			Processor.Start();
		}

		public void Leave()
		{
			// The processor is stopped before the AI, map objects, units and map are cleared, so
			// none of them is emptied while it is still running.
			Processor.Stop();
			
			Ai.Clear();
			MapObjects.Clear();
			Units.Clear();
			Map.SetSize(0, 0);
			
			OrderDispatcher.Reset(1);
		}
		
		#region IRegistryEntry implementation
		public string UniqueID
		{
			get
			{
				return "GameInstance";
			}
		}
		#endregion
	}
}
