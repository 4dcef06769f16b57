/*
 * Trigger action that creates a unit from a template for a team and places it on the nearest
 * placeable hex around Field, facing Direction. It then starts the unit's turn and spends its
 * actions.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Actions
{
	/// <summary>
	/// Spawned ein neue Einheit
	/// </summary>
	public class SpawnUnit : GalsaNia.BW.Game.Core.Triggers.Action
	{
		UnitManager _units;
		Map _map;

		public string UnitTemplateName
		{
			get;
			set;
		}

		public int Team
		{
			get;
			set;
		}

		public Hex Field
		{
			get;
			set;
		}

		public SegmentDirection Direction
		{
			get;
			set;
		}

		/// <summary>
		/// Caches the unit manager and the map, so this must run before Execute.
		/// </summary>
		public override void RegisterWithGame(GameInstance game)
		{
			base.RegisterWithGame(game);

			_units = game.Units;
			_map = game.Map;
		}

		#region IAction Members
		public override void Execute(IEventContext e)
		{
			var unit = _units.Create(UnitTemplateName, Team);

			// Execute stops without error when the unit can't be created, when it has no
			// MovementModule, or when no placeable field is found from Field within the limit 10.
			if (unit == null)
			{
				return;
			}

			var movementModule = unit.Modules.FindFirst<MovementModule>();

			if (movementModule == null)
			{
				return;
			}

			Hex nextUnfrozenField = new Hex();

			if (!movementModule.FindClosestPlaceableField(Field, 10,
				NavLayer.FieldOccupationFlags.NONE,
				ref nextUnfrozenField))
			{
				return;
			}

			unit.AddToMap(_map, nextUnfrozenField, Direction);
			unit.TurnStarted(unit.OwnerPlayer, false);

			var actionModule = unit.Modules.FindFirst<ActionModule>();

			if (actionModule != null)
			{
				actionModule.UseAllActions();
			}
		}

		public override string ToString()
		{
			return "Spawn " + UnitTemplateName + " at " + Field;
		}
		#endregion
	}
}
