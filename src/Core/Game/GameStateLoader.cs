/*
 * Restores and stores a whole game state as five child nodes of one element: mission, processor,
 * random, dispatcher and variables. LoadMap and SaveMap visit these nodes in the same order and
 * use the same node and attribute names. A saved element therefore loads back into the objects
 * given to the constructor. The mission goes through a MissionLoader built around the given
 * mission. The processor, generator, dispatcher and variables read from or write to those shared
 * objects directly.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Missions.Serialization;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Game
{
	/// <summary>
	/// Game state loader will load and save a whole game state including
	/// mission, processor, random generator, order dispatcher and variables
	/// </summary>
	internal class GameStateLoader : IMapLoader
	{
		private readonly GameProcessor _processor;
		private readonly OrderDispatcher _orderDispatcher;
		private readonly RandomGenerator _random;
		private readonly MissionLoader _missionLoader;
		private readonly VariablesManager _variables;

		public GameStateLoader(Mission mission, GameProcessor processor, OrderDispatcher dispatcher, RandomGenerator random, VariablesManager variables)
		{
			// The MissionLoader is created once here and then used by both LoadMap and SaveMap.
			_missionLoader = new MissionLoader(mission);
			_processor = processor;
			_random = random;
			_orderDispatcher = dispatcher;
			_variables = variables;
		}

		public void LoadMap( IGraphSerializer element )
		{
			var missionElement = element.GetChildNode("mission");
			_missionLoader.InitializeMission(missionElement);

			var processorElement = element.GetChildNode("processor");
			_processor.Deserialize(processorElement);

			var randomElement = element.GetChildNode("random");
			// Z and W are read back as unsigned values from the same attributes SaveMap writes.
			_random.Z = randomElement.GetAttribute<uint>("z");
			_random.W = randomElement.GetAttribute<uint>("w");

			var dispatcherElement = element.GetChildNode("dispatcher");
			// The dispatcher is reset to the stored next order id; if that attribute is missing,
			// it starts at 1.
			_orderDispatcher.Reset(dispatcherElement.GetAttribute<int>("next_order_id", 1));

            var variablesElement = element.GetChildNode("variables");
			_variables.Deserialize(variablesElement);
		}

		public void SaveMap( IGraphSerializer element )
		{
			var missionElement = element.CreateChildNode("mission");
			_missionLoader.SaveMission(missionElement);

			var processorElement = element.CreateChildNode("processor");
			_processor.Serialize(processorElement);

			var randomElement = element.CreateChildNode("random");
			randomElement.SetAttribute("z", _random.Z);
			randomElement.SetAttribute("w", _random.W);

			var dispatcherElement = element.CreateChildNode("dispatcher");
			// Only the dispatcher's next order id is stored, and LoadMap passes that value to
			// Reset.
			dispatcherElement.SetAttribute("next_order_id", _orderDispatcher.NextOrderId);

            var variablesElement = element.CreateChildNode("variables");
			_variables.Serialize(variablesElement);
		}
	}
}
