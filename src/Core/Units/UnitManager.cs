/*
 * Keeps the set of all live units and drives their life cycle, from creation from templates
 * through turn callbacks to removal, death and wreck spawning, and turns unit and map events into
 * manager-level events for other parts of the game. Map hex clicks and hovers become unit
 * selection and highlighting, and the game processor's turn events are passed on to every unit.
 * Units enter through Spawn, which places them on the map, or Create, which does not; both build
 * modules and then call Add to register the unit and subscribe to its events. Unit ids come from a
 * running highest-id counter that explicit ids also raise, so GetFreeUnitId stays ahead of every
 * id handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.MapObjects;

namespace GalsaNia.BW.Game.Core.Units
{
	public class UnitManager
	{
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitAdded;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitLevelUp;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitFought;
		public event EventHandler<LoadedUnitEventArgs> OnUnitLoadedUnit;
		public event EventHandler<UnitChangedEventArgs> OnUnitChangedTeam;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitSelected;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitHighlighted;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitRemoved;
		public event EventHandler<DieEventArgs> OnUnitDied;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitOrderVisualized;
		public event EventHandler<UnitEventArgs.UnitEventArgs> OnUnitOrderReceived;
		public event EventHandler<UnitEventArgs.UnitEventArgs> FocusOnUnit;
		private UnitTemplates _unitTemplates;

		public UnitTemplates UnitTemplates
		{
			get { return _unitTemplates; }
		}
		private UnitUpgradeTemplates _unitUpgradeTemplates;

		public UnitUpgradeTemplates UnitUpgrades
		{
			get { return _unitUpgradeTemplates; }
		}
		private Map _map;
		private AuraFactory _auraFactory;
		private HashSet<Unit> _allUnits;
		private GameProcessor _processor;
		private Unit _selectedUnit;

		public Unit SelectedUnit
		{
			get { return _selectedUnit; }
		}
		/// <summary>
		/// Highest unit id seen so far; GetFreeUnitId increments it before returning, and
		/// OnGameStarted resets it from the units present.
		/// </summary>
		private int _highestUnitId;
		private ObjectRegistry _objectRegistry;
		private readonly IRandomSource _randomSrc;
		private ModuleFactory _moduleFactory;
		private OrderDispatcher _dispatcher;

		public AuraFactory AuraFactory
		{
			get { return _auraFactory; }
		}

		public UnitManager(UnitTemplates unitTemplates, UnitUpgradeTemplates upgradeTemplates, GameProcessor processor, Map map, ObjectRegistry registry, IRandomSource rndSrc, MapObjectManager mapObjects, OrderDispatcher dispatcher)
		{
			_map = map;
			_map.HexSelected += OnHexSelected;
			_map.HexHovered += OnHexHovered;
			_randomSrc = rndSrc;
			_allUnits = new HashSet<Unit>();
			_auraFactory = new AuraFactory();
			_unitTemplates = unitTemplates;
			_unitUpgradeTemplates = upgradeTemplates;
			_processor = processor;
			_processor.GameStarted += OnGameStarted;
			_processor.TurnStarted += OnTurnStarted;
			_processor.TurnEnded += OnTurnEnded;
			_mapObjects = mapObjects;
			_highestUnitId = 0;
			_objectRegistry = registry;
			_moduleFactory = new ModuleFactory(this, _map);
			_dispatcher = dispatcher;
		}

		private void OnTurnStarted(object sender, GameProcessorEventArgs e)
		{
			// Selection is cleared at every turn start so a unit selected in the previous turn
			// does not stay selected for the next player.
			SelectUnit(null);
			foreach (Unit unit in _allUnits)
			{
				unit.TurnStarted(e.Player, e.IsAfterLoad);
			}
		}

		private void OnTurnEnded(object sender, PlayerEventArgs e)
		{
			SelectUnit(null);
			// Iterating a copy lets the loop continue even if a unit's TurnEnded adds or removes
			// units from _allUnits, which would otherwise make the HashSet enumerator throw.
			HashSet<Unit> unitCopies = new HashSet<Unit>(_allUnits);
			foreach (Unit unit in unitCopies)
			{
				unit.TurnEnded(e.Player);
			}
		}

		private void OnGameStarted(object sender, GameProcessorEventArgs e)
		{
			// Resyncs the counter with the units already present, for example ids 3 and 7 give 7,
			// so the next free id is 8; with no units it starts again from 0 and the first free id
			// is 1.
			if (_allUnits.Count > 0)
			{
				_highestUnitId = _allUnits.Max(u => u.Id);
			}
			else
			{
				_highestUnitId = 0;
			}
		}

		/// <summary>
		/// Returns null and changes nothing when the factory does not know the aura name; otherwise
		/// the new aura is added to the unit with the given persistent flag.
		/// </summary>
		public Aura ApplyAuraOnUnit(string auraName, Unit unit, bool persistent)
		{
			var newAura = _auraFactory.CreateAuraByName(auraName);
			if (newAura != null)
			{
				newAura.persistent = persistent;
				unit.AddAura(newAura);
			}
			return newAura;
		}

		public Aura RemoveAuraFromUnit(string auraName, Unit unit)
		{
			return unit.RemoveAura(auraName);
		}

		public Unit PickUnit(Hex pos)
		{
			return _map.Units[pos];
		}

		private void OnHexHovered(object sender, HexEventArgs e)
		{
			Unit unit = PickUnit(e.Hex);

			HighlightUnit(unit);
		}

		/// <summary>
		/// Clicking a hex whose unit lies on a hex not visible in the current visibility layer, or
		/// that is hidden for the last local human's team, selects nothing, so hidden units cannot
		/// be revealed by clicking.
		/// </summary>
		private void OnHexSelected(object sender, HexEventArgs e)
		{
			Unit unit = PickUnit(e.Hex);

			if (unit != null)
			{
				bool currentlyVisible = _map.Visibility.CurrentLayer.IsVisible(unit.Placement.Position);
				bool selectedHidden = _processor.LastLocalHuman != null && unit.IsHiddenFor(_processor.LastLocalHuman.Team);

				if (!currentlyVisible || selectedHidden)
				{
					unit = null;
				}
			}

			SelectUnit(unit);
		}

		public void HighlightUnit(Unit u)
		{
			if (OnUnitHighlighted != null)
			{
				OnUnitHighlighted(this, new UnitEventArgs.UnitEventArgs(u));
			}
		}

		public void SelectUnit(Unit u)
		{
			_selectedUnit = u;
			if (OnUnitSelected != null)
			{
				OnUnitSelected(this, new UnitEventArgs.UnitEventArgs(u));
			}
		}

		/// <summary>
		/// Spawn and Create by name throw KeyNotFoundException for an unknown template before any
		/// unit or id is touched.
		/// </summary>
		public Unit Spawn(int id, string unitName, int team, Hex field, SegmentDirection dir)
		{
			if (!_unitTemplates.Contains(unitName))
			{
				throw new KeyNotFoundException("Unit template " + unitName + " not found");
			}
			return Spawn(id, _unitTemplates.GetEntry(unitName), team, field, dir);
		}

		/// <summary>
		/// Rebuilds the unit with id from another template, keeping its id, team, hex and facing;
		/// the old unit is fully removed, with OnUnitRemoved raised, before the new one is spawned.
		/// Returns null when no unit has that id.
		/// </summary>
		public Unit Replace(int id, string unitTemplateName)
		{
			Unit unit = _allUnits.FirstOrDefault(u => u.Id == id);
			if (unit != null)
			{
				Hex position = unit.Placement.Position;
				SegmentDirection dir = unit.Placement.Direction;
				int team = unit.Team;
				Remove(unit);
				var newUnit = Spawn(id, unitTemplateName, team, position, dir);
				return newUnit;
			}
			return null;
		}

		/// <summary>
		/// Raising the counter here keeps later GetFreeUnitId results above explicit ids, for
		/// example spawning id 12 while the counter is 5 makes the next free id 13. Modules are
		/// added before the unit is put on the map, and Add runs last so OnUnitAdded sees a placed
		/// unit.
		/// </summary>
		public Unit Spawn(int id, UnitTemplate template, int team, Hex field, SegmentDirection dir)
		{
			if (_highestUnitId < id)
			{
				_highestUnitId = id;
			}
			Unit u = new Unit(id, this, template, team);

			AddModules(template, u);

			u.AddToMap(_map, field, dir);

			Add(u);
			return u;
		}

		public Unit Create(string unitName, int team)
		{
			if (!_unitTemplates.Contains(unitName))
			{
				throw new KeyNotFoundException("Unit template " + unitName + " not found");
			}
			return Create(_unitTemplates.GetEntry(unitName), team);
		}

		public Unit Create(int id, string unitName, int team)
		{
			if (!_unitTemplates.Contains(unitName))
			{
				throw new KeyNotFoundException("Unit template " + unitName + " not found");
			}
			return Create(id, _unitTemplates.GetEntry(unitName), team);
		}

		public Unit Create(UnitTemplate template, int team)
		{
			return Create(GetFreeUnitId(), template, team);
		}

		/// <summary>
		/// Same as Spawn except the unit is never placed on the map, so it starts off-map.
		/// </summary>
		public Unit Create(int id, UnitTemplate template, int team)
		{
			if (_highestUnitId < id)
			{
				_highestUnitId = id;
			}
			Unit u = new Unit(id, this, template, team);

			AddModules(template, u);

			Add(u);
			return u;
		}


		/// <summary>
		/// Only acts when the current player is a local human who owns the selected unit; it queues
		/// a SleepOrder through the dispatcher rather than changing the unit directly, then moves
		/// selection to the next unit.
		/// </summary>
		public void ToggleSelectedUnitSleeping()
		{
			if (_selectedUnit == null)
			{
				return;
			}
			Game.Player player = _processor.CurrentPlayer;
			UnityEngine.Debug.Log("==> Team : " + (player != null ? (object)player.Team : null));
			if (player == null || player.PlayerType != PlayerType.LocalHuman || _selectedUnit.Team != player.Team)
			{
				return;
			}
			_dispatcher.Queue(new SleepOrder(_selectedUnit));
			SelectNextUnit(_selectedUnit, 1);
		}

		/// <summary>
		/// Order matters: the vision and interact modules are added first, then the template's
		/// configured modules, and Init runs only once all modules are in place.
		/// </summary>
		private void AddModules(UnitTemplate template, Unit newUnit)
		{
			// Add vision or "detector" module by default
			newUnit.Modules.Add(new VisionModule(newUnit.Properties));

			InteractModule interactModule = new InteractModule();
			interactModule.Tools = new ToolCollection(template.Tools);
			interactModule.RandomSource = _randomSrc;
			newUnit.Modules.Add(interactModule);

			_moduleFactory.AddModule(template, newUnit, template.ModuleConfig);
			newUnit.Modules.Init();
		}

		/// <summary>
		/// Registers the unit with the object registry and subscribes to its order and death events
		/// so they can be re-raised or handled here.
		/// </summary>
		public void Add(Unit unit)
		{
			if (_allUnits.Contains(unit))
			{
				throw new Exception("Unit already added");
			}
			_allUnits.Add(unit);
			_objectRegistry.Register(unit);
			unit.OrderVisualized += unit_OrderVisualized;
			unit.OrderReceived += unit_OrderReceived;
			unit.Died += unit_Died;
			HighlightSet hl = new HighlightSet(unit.Placement.Position, HighlightType.JAMMED);
			if (OnUnitAdded != null)
			{
				OnUnitAdded(this, new UnitEventArgs.UnitEventArgs(unit));
			}
		}

		/// <summary>
		/// A unit's own Died event is routed into UnitDied, which handles wrecks, OnUnitDied and
		/// removal.
		/// </summary>
		private void unit_Died(object sender, DieEventArgs e)
		{
			UnitDied(e.Unit, e.Source);
		}

		void unit_OrderVisualized(object sender, EventArgs e)
		{
			if (OnUnitOrderVisualized != null)
			{
				OnUnitOrderVisualized(sender, e as UnitEventArgs.UnitEventArgs);
			}
		}

		void unit_OrderReceived(object sender, EventArgs e)
		{
			if (OnUnitOrderReceived != null)
			{
				OnUnitOrderReceived(sender, e as UnitEventArgs.UnitEventArgs);
			}
		}

		/// <summary>
		/// Takes the unit off the map, detaches its order handlers, drops it from the set and
		/// registry, raises OnUnitRemoved, broadcasts map unit changes, and clears the selection if
		/// this unit was selected.
		/// </summary>
		public void Remove(Unit unit)
		{
			unit.RemoveFromMap();
			unit.OrderVisualized -= unit_OrderVisualized;
			unit.OrderReceived -= unit_OrderReceived;
			_allUnits.Remove(unit);
			_objectRegistry.DeregisterExecuter(unit);
			if (OnUnitRemoved != null)
			{
				OnUnitRemoved(this, new UnitEventArgs.UnitEventArgs(unit));
			}
			_map.Units.BroadcastChanges();
			if (_selectedUnit == unit)
			{
				SelectUnit(null);
			}
		}

		/// <summary>
		/// Does nothing when the team is unchanged; otherwise the event carries the previous owner
		/// so handlers can compare old and new teams.
		/// </summary>
		public void ChangeTeam(Unit unit, int newTeam)
		{
			int originOwner = unit.Team;
			if (originOwner != newTeam)
			{
				unit.ChangeTeam(newTeam);

				if (OnUnitChangedTeam != null)
				{
					OnUnitChangedTeam(this, new UnitChangedEventArgs(unit, originOwner));
				}
				_map.Units.BroadcastChanges();
			}
		}

		public Unit GetUnit(int id)
		{
			return _allUnits.FirstOrDefault(u => u.Id == id);
		}

		public IEnumerable<Unit> GetUnits()
		{
			return _allUnits;
		}

		public IEnumerable<Unit> GetUnitsOnMap()
		{
			return _allUnits.Where(unit => unit.Placement.IsOnMap);
		}

		public IEnumerable<Unit> GetUnitsOfTeam(int teamId)
		{
			return _allUnits.Where(unit => unit.Team == teamId);
		}

		/// <summary>
		/// Each team that owns at least one unit appears once, in ascending order.
		/// </summary>
		public IEnumerable<int> GetTeams()
		{
			return _allUnits.Select(each => each.Team).Distinct().OrderBy(i => i);
		}

		public Unit GetUnitById(int id)
		{
			return _allUnits.FirstOrDefault(unit => unit.Id == id);
		}

		/// <summary>
		/// Collects every on-map unit that is not hidden for the target's team, sits on a hex
		/// visible in the current layer, and whose interact module reports it could attack the
		/// target at targetPosition, counting the action it would need.
		/// </summary>
		public List<Unit> FindThreats(Unit target, Hex targetPosition)
		{
			List<Unit> enemies = new List<Unit>();
			foreach (Unit enemy in _allUnits)
			{
				if (enemy.Placement.IsOnMap && !enemy.IsHiddenFor(target.Team) && _map.Visibility.CurrentLayer.IsVisible(enemy.Placement.Position))
				{
					InteractModule im = enemy.Modules.FindFirst<InteractModule>();
					if (im != null && im.CanAttack(target, targetPosition, considerAction: true))
					{
						enemies.Add(enemy);
					}
				}
			}
			return enemies;
		}

		/// <summary>
		/// Each candidate must be an enemy on the map, not hidden for the attacker's team, visible
		/// when a layer exists, have a health module, and be within 10 hexes of attackerPosition;
		/// the attacker's own health, or 1 without a health module, feeds the result.
		/// </summary>
		internal List<AttackResult> FindPossibleTargets(Unit attacker, Hex attackerPosition)
		{
			VisibilityLayer vc = _map.Visibility.CurrentLayer;

			List<AttackResult> allTargets = new List<AttackResult>();
			InteractModule interactModule = attacker.Modules.FindFirst<InteractModule>();
			if (interactModule != null)
			{
				foreach (Unit defender in _allUnits)
				{
					if (attacker.IsEnemy(defender) && defender.Placement.IsOnMap)
					{
						if (!defender.IsHiddenFor(attacker.Team) && (vc == null || vc.IsVisible(defender.Placement.Position)))
						{
							if (defender.Modules.FindFirst<HealthModule>() != null)
							{
								HealthModule hp = attacker.Modules.FindFirst<HealthModule>();
								AttackResult attackResult = new AttackResult(attacker, hp == null ? 1f : hp.Health, defender);
								attackResult.AttackPosition = attackerPosition;
								// Possible starts false so only results that EvalAttackResult
								// marks as possible are returned.
								attackResult.Possible = false;
								if (attackerPosition.Distance(defender.Placement.Position) <= 10)
								{
									interactModule.EvalAttackResult(attackResult);
									if (attackResult.Possible)
									{
										allTargets.Add(attackResult);
									}
								}
							}
						}
					}
				}
			}
			return allTargets;
		}


		/// <summary>
		/// Cycles through the active on-map units of the current visibility layer's team. With
		/// three units, moving forward from index 2 gives 3, which wraps to 0, and moving back from
		/// 0 gives -1, which wraps to 2; a unit not in the list starts at 0, and an empty list
		/// selects nothing.
		/// </summary>
		public void SelectNextUnit(Unit selectedUnit, int direction)
		{
			var visibilityLayer = _map.Visibility.CurrentLayer;
			if (visibilityLayer == null) return;
			int team = visibilityLayer.Team;

			var units = GetUnitsOfTeam(team).Where(unit => unit.IsActive() && unit.Placement.IsOnMap).ToList();
			int index = units.IndexOf(selectedUnit);

			//if no unit is selected yet, select first unit
			if (index < 0) index = 0;
			else index += direction;

			if (index >= units.Count) index = 0;
			else if (index < 0) index = units.Count - 1;

			if (index < units.Count)
			{
				Unit unit = units[index];
				this.SelectUnit(unit);
				if (this.FocusOnUnit != null) FocusOnUnit(this, new UnitEventArgs.UnitEventArgs(unit));
			}
		}

		public void Clear()
		{
			// A copy is iterated because Remove deletes from _allUnits during the loop.
			Unit[] units = new Unit[_allUnits.Count];

			_allUnits.CopyTo(units);

			foreach (Unit unit in units)
			{
				Remove(unit);
			}
		}

		/// <summary>
		/// Damages the ground under the unit, then spawns a wreck if the template names one, adding
		/// the "_water" suffix on water fields. OnUnitDied is raised before Destroy and removal, so
		/// handlers still see the unit's position and state.
		/// </summary>
		internal void UnitDied(Unit unit, IDamageSource source)
		{
			_map.Grounds.DamageField(unit.Placement.Position);
			Hex position = unit.Placement.Position;
			int fieldType = _map.Grounds.GetField(position.X, position.Y).Type;
			string wreckType = unit.Template.WreckType;
			if (!string.IsNullOrEmpty(wreckType))
			{
				if (HexField.WATER_TYPE_IDS.Contains(fieldType))
				{
					wreckType += "_water";
				}
				_mapObjects.SpawnWreck(unit, unit.Placement.Position, unit.Placement.Direction, wreckType);
			}
			if (OnUnitDied != null)
			{
				OnUnitDied(this, new UnitEventArgs.DieEventArgs(unit, source));
			}
			unit.Destroy();
			unit.RemoveFromMap();
			Remove(unit);
		}

		public int GetFreeUnitId()
		{
			_highestUnitId++;
			return _highestUnitId;
		}

		/// <summary>
		/// Units without a "might" property add nothing, because Sum skips null values; the total
		/// is truncated to an int, so mights of 2.5 and 3.0 give 5.
		/// </summary>
		public int GetTeamMight(int teamId)
		{
			int team_might = (int)GetUnitsOfTeam(teamId).Sum(unit => { if (!unit.Properties.Has("might")) return (float?)null; return (float?)unit.Properties.Get("might"); });
			return team_might;
		}

		/// <summary>
		/// The HasAura checks make repeated calls harmless, and the god aura is applied as
		/// non-persistent.
		/// </summary>
		public void SetGodMode(int teamId, bool active)
		{
			foreach (Unit unit in _allUnits)
			{
				if (unit.Team == teamId)
				{
					if (active)
					{
						if (!unit.HasAura("god"))
						{
							ApplyAuraOnUnit("god", unit, false);
						}
					}
					else
					{
						if (unit.HasAura("god"))
						{
							RemoveAuraFromUnit("god", unit);
						}
					}
				}
			}
			Logger.Log("GodMode " + (active ? "active" : "inactive") + " for team " + teamId, LogLevel.Log);
		}

		internal void UnitLevelUp(Unit unit)
		{
			if (OnUnitLevelUp != null)
			{
				OnUnitLevelUp(this, new UnitEventArgs.UnitEventArgs(unit));
			}
		}

		internal void UnitFought(Unit unit)
		{
			if (OnUnitFought != null)
			{
				OnUnitFought(this, new UnitEventArgs.UnitEventArgs(unit));
			}
		}

		public void UnitLoadedUnit(Unit container, Unit loadedUnit)
		{
			if (OnUnitLoadedUnit != null)
			{
				OnUnitLoadedUnit(this, new LoadedUnitEventArgs(container, loadedUnit));
			}
		}

		public MapObjectManager _mapObjects { get; set; }

		/// <summary>
		/// Keeps the selection from pointing at a unit that has left the map.
		/// </summary>
		internal void RemovedFromMap(Unit unit)
		{
			if (_selectedUnit == unit)
			{
				SelectUnit(null);
			}
		}

		internal bool AreAllies(int team1, int team2)
		{
			return _processor.AreAllies(team1, team2);
		}

		internal bool AreEnemies(int team1, int team2)
		{
			return _processor.AreEnemies(team1, team2);
		}

		/// <summary>
		/// Queued as a suborder on the dispatcher instead of being run at once.
		/// </summary>
		internal void QueueUnitEffect(Unit executer, string p, Unit triggeringUnit)
		{
			_dispatcher.QueueSuborder(new UnitEffectOrder(executer, p, triggeringUnit));
		}

		internal Game.Player GetPlayerByTeam(int team)
		{
			return _processor.GetPlayer(team);
		}
	}
}
