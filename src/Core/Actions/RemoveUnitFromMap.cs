/*
 * Trigger action that takes one unit off the map and broadcasts the map change, plus the loader
 * that reads and writes the action. The unit comes from a fixed id, or from the event context's
 * "unit" value when the id is -1. RegisterWithGame must run before Execute, because it supplies
 * the unit manager and the map.
 */
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;

using System;


namespace GalsaNia.BW.Game.Core.Actions
{
	public class RemoveUnitFromMap : Triggers.Action
	{
		private UnitManager _units;
		private Map _map;
		
		public int UnitId
		{
			get;
			set;
		}

		public override void RegisterWithGame(GameInstance game)
		{
			base.RegisterWithGame(game);
			_units = game.Units;
			_map = game.Map;
		}

		public override void Execute(IEventContext e)
		{
			Unit target = null;
			if (UnitId == -1)
			{
				target = e.GetValue<Unit>("unit");
			}
			else
			{
				target = _units.GetUnitById(UnitId);
			}
			// If no unit is found, nothing is removed and no change is broadcast.
			if (target != null)
			{
				target.RemoveFromMap();
				_map.BroadcastChanges();
			}
		}
		
		public override string ToString()
		{
			return string.Format("Remove Unit {0}", UnitId);
		}
	}

	public class RemoveUnitFromMapActionLoader : ILoader<Triggers.Action>
	{
		#region ILoader implementation

		public Triggers.Action Load(IGraphSerializer serializer)
		{
			string loaderType = serializer.GetAttribute("type", "");
			if (loaderType == "RemoveUnitFromMap")
			{
				// A missing unitid attribute reads as -1, so the loaded action targets the
				// context's unit.
				return new RemoveUnitFromMap() { UnitId = serializer.GetAttribute("unitid", -1) };
			}
			// Null signals that this node is not a RemoveUnitFromMap action.
			return null;
		}

		public bool Save(Triggers.Action item, IGraphSerializer serializer)
		{
			RemoveUnitFromMap action = item as RemoveUnitFromMap;
			if (action != null)
			{
				serializer.SetAttribute("type", "RemoveUnitFromMap");
				// Leaving out -1 still round-trips, because Load reads a missing attribute back as
				// -1.
				if (action.UnitId != -1)
				{
					serializer.SetAttribute("unitid", action.UnitId);
				}
				return true;
			}
			return false;
		}

		public Triggers.Action CreateNew()
		{
			return new RemoveUnitFromMap();
		}

		public string Name {
			get {
				return "Remove Unit From Map";
			}
		}

		#endregion
	}
}
