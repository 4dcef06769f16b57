using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;
namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// Modul für Einheiten die andere Einheiten laden können.
    /// </summary>
    public class ContainerModule : Module, Interfaces.IGamestateListener, Interfaces.IFieldOccupationProvider, Interfaces.ITeamListener, Interfaces.IGameProcessorListener , Interfaces.IMapListener
    {
        /// <summary>
        /// Informationen über die geladenen Einheiten
        /// </summary>
        public class LoadedUnit
        {
            public LoadedUnit()
            {
                Locked = false; 
            }
            public int Id;
            public bool Locked;
        }
        /// <summary>
        /// Wird gefeuert wenn sich die Zahl der geladenen Einheiten geändert hat
        /// </summary>
        public event EventHandler LoadedUnitsChanged;

        #region Member

        /// <summary>
        /// Geladene Units im Container
        /// </summary>
        private List<LoadedUnit> _loadedUnits;
        
        /// <summary>
        /// Zahl der Plätze im Container
        /// </summary>
        private int _capacity;
        /// <summary>
        /// Die Tags die dieser Container selbst haben muss damit er andere Einheiten aufnehmen kann/entladen kann
        /// </summary>
        private TagCollection _selfIncludeTags;
        /// <summary>
        /// Die Tags die dieser Container selbst nicht haben darf damit er andere Einheiten aufnehmen kann/entladen kann
        /// </summary>
        private TagCollection _selfExcludeTags;

        /// <summary>
        /// Die Tags die andere Einheiten beim laden ignorieren muss
        /// </summary>
        private TagCollection _excludeTags;

        /// <summary>
        /// Die Tags die ander Einheiten beim laden haben müssen
        /// </summary>
        private TagCollection _includeTags;

        /// <summary>
        /// Die hexes auf der Einheiten entladen werden können
        /// </summary>
        private HashSet<Hex> _unloadHexes;
        /// <summary>
        /// Container kann nicht entladen werden
        /// </summary>
        private bool _noUnload;
        /// <summary>
        /// Container kann nicht reparieren
        /// </summary>
        private bool _noRepair;
        /// <summary>
        /// Container erlaubt current container als ziel beim entladen
        /// </summary>
        private bool _unloadToContainerAllowed;



        #endregion

        #region Public Properties

        /// <summary>
        /// Container kann nicht entladen werden
        /// </summary>
        public bool NoUnload
        {
            get { return _noUnload; }
            set { _noUnload = value; }
        }
        /// <summary>
        /// Container kann nicht reparieren
        /// </summary>
        public bool NoRepair
        {
            get { return _noRepair; }
            set { _noRepair = value; }
        }
        /// <summary>
        /// Container erlaubt Container Einheit als Entlade ziel (Prozessor wird ausgeführt etc)
        /// </summary>
        public bool UnloadToContainerAllowed
        {
            get { return _unloadToContainerAllowed; }
            set { _unloadToContainerAllowed = value; }
        }
        /// <summary>
        /// Größe des Containers in Einheiten
        /// </summary>
        public int Capacity
        {
            get { return _capacity; }
        }


        /// <summary>
        /// Zugroff auf die verfügbaren entlade hexes
        /// </summary>
        public IEnumerable<Hex> UnloadHexes
        {           
            get 
            {
                // The conversion uses the container's current placement, so results change
                // whenever the container moves or turns.
                foreach (var each in _unloadHexes)
                {
                    yield return Container.Unit.Placement.LocalToGlobalHex(each);
                }
            }
        }

        #endregion

        /// <summary>
        /// Initialisierung bei der mit den Daten des Typchart-Templates gearbeitet wird.
        /// </summary>
        public ContainerModule(int capacity,
                               TagCollection selfIncludeTags,
                               TagCollection selfExcludeTags,
                               TagCollection includeTags,
                               TagCollection excludeTags)
        {
            _capacity = capacity;
            // The list is presized to the capacity, but nested cargo merged in by LoadUnit can
            // still grow it past that.
            _loadedUnits = new List<LoadedUnit>(capacity);
            _selfIncludeTags = selfIncludeTags;
            _selfExcludeTags = selfExcludeTags;
            _includeTags = includeTags;
            _excludeTags = excludeTags;
            _unloadHexes = new HashSet<Hex>();
        }
        

        /// <summary>
        /// Einen Hex zum entladen hinzufügen (nur zur Laufzeit)
        /// z.B. für Kadaver-Produktion Start-Hexes greifen, oder Flughäfen etc.
        /// </summary>
        /// <param name="localHex"></param>
        public void AddUnloadHex(Hex localHex)
        {
            // Hexes are stored in container-local coordinates and converted to global positions
            // only when UnloadHexes is enumerated.
            _unloadHexes.Add(localHex);
        }

        
        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            Container.RegisterCallback<UnloadUnitOrder>(ExecuteUnloadOrder);
            Container.RegisterCallback<RepairUnitOrder>(ExecuteRepairOrder);
            
        }

        bool ExecuteUnloadOrder(UnloadUnitOrder order)
        {
            // CanUnload is checked first, so a container whose own tags do not match never touches
            // its cargo list.
            if (CanUnload() && UnloadUnit(order.UnitToUnload, order.TargetField))
            {
                FireLoadedUnitsChanged();
                return true;
            }
            return false;
        }

        private void FireLoadedUnitsChanged()
        {
            if (LoadedUnitsChanged != null)
            {
                LoadedUnitsChanged(this, EventArgs.Empty);
            }
        }

        bool ExecuteRepairOrder(RepairUnitOrder order)
        {
            // Repair succeeds only for loaded units and, on success, leaves the unit locked until
            // TurnEnded.
            if (RepairUnit(order.TargetUnit))
            {
                FireLoadedUnitsChanged();
                return true;
            }
            return false;
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {
            // The list is always cleared, so a unit node without a "container" child loads as an
            // empty container.
            _loadedUnits.Clear();
            var containerNode = unitNode.GetChildNode("container");
            if (containerNode != null)
            {
                foreach (var node in containerNode.GetChildNodes("loaded"))
                {
                    int unitid = node.GetAttribute("unitid", -1);
                    // Entries with a missing or negative unitid are dropped.
                    if (unitid >= 0)
                    {
                        var lu = new LoadedUnit();
                        lu.Id = unitid;
                        lu.Locked = node.GetAttribute("locked", false);
                        _loadedUnits.Add(lu);
                    }
                }
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            var containerNode = unitNode.CreateChildNode("container");
            foreach (var loaded in _loadedUnits)
            {
                IGraphSerializer node = containerNode.CreateChildNode("loaded");
                node.SetAttribute("unitid", loaded.Id);
                // "locked" is written only when true; LoadGameState reads a missing attribute as
                // false.
                if (loaded.Locked)
                {
                    node.SetAttribute("locked", loaded.Locked);
                }
            }
        }

        public MovementModule.PathPruning GetPathPruning(Unit unit)
        {
            return MovementModule.PathPruning.None;
        }

        public void GetOccupationFlags(Unit unit, Hex field, ref Layers.NavLayer.FieldOccupationFlags occupation)
        {
            // Only units of the container's own team that are already loaded or could be loaded
            // change the flags.
            if (Container.Unit.IsMyTeam(unit) &&
                (HasLoaded(unit) || CanLoad(unit).Possible))
            {
                // A blocked field becomes a container target and stops being passable; otherwise
                // the unit may pass through.
                if (Container.Unit.Placement.IsBlocked(field))
                {
                    occupation = occupation | Layers.NavLayer.FieldOccupationFlags.CONTAINER_UNIT;
                    occupation = occupation & ~Layers.NavLayer.FieldOccupationFlags.PASSABLE_UNIT;
                }
                else
                {
                    occupation = occupation | Layers.NavLayer.FieldOccupationFlags.PASSABLE_UNIT;
                }
                // The container is never reported as an enemy to a friendly unit that it can take
                // in.
                occupation = occupation & ~Layers.NavLayer.FieldOccupationFlags.ENEMY_UNIT;
            }
        }

        /// <summary>
        /// liefert zurück ob der Container entladen werden kann
        /// </summary>        
        public bool CanUnload()
        {
            return !_noUnload && Container.Unit.Tags.AreMatching(_selfIncludeTags, _selfExcludeTags);
        }

        /// <summary>
        /// liefert zurück ob die gegebene einheit im container geladen ist
        /// </summary>       
        public bool HasLoaded(Unit unit)
        {
            return (from lu in _loadedUnits where lu.Id == unit.Id select lu).Any();
        }

        /// <summary>
        /// liefert zurück ob die gegebene Einheit geladen werden kann.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public CanLoadResult CanLoad(Unit unit)
        {
            // A container can never load itself.
            if (unit == Container.Unit)
            {
                return new CanLoadResult(false);
            }
            // Containers owned by a local AI player never accept cargo through this check.
            if (GameApplication.Instance.Game.Processor.GetPlayer(Container.Unit.Team).PlayerType == Core.Game.PlayerType.LocalAI)
            {
                return new CanLoadResult(false);
            }
            if (!unit.Tags.AreMatching(_includeTags, _excludeTags))
            {
                return new CanLoadResult(false, CannotLoadReason.UnitNotMatching);
            }
            // ist die Einheit selbst ein container?dann muss man ggf mehr platz haben
            int requiredSpace = 1;
            var subContainer = unit.Modules.FindFirst<ContainerModule>();
            if (subContainer != null)
            {
                requiredSpace += subContainer._loadedUnits.Count;
            }
            if (requiredSpace > (_capacity - _loadedUnits.Count))
            {
                return new CanLoadResult(false, CannotLoadReason.ContainerFull);
            }
            return new CanLoadResult(true);
        }

        public IEnumerable<LoadedUnit> GetLoadedUnits()
        {
            return _loadedUnits;
        }

        public LoadedUnit GetLoadedUnit(int unitid)
        {
            return _loadedUnits.FirstOrDefault(each => each.Id == unitid);
        }

        /// <summary>
        /// Die Einheit im Container reparieren.
        /// Wird beim Ausführen einer RepairUnitOrder aufgerufen.
        /// </summary>
        /// <param name="unit">unit ist Teil des Containers, hasLoaded(unit) == true</param>
        private bool RepairUnit(Unit unit)
        {
            if (_noRepair)
            {
                return false;
            }
            var loaded = GetLoadedUnit(unit.Id);
            if (loaded == null)
            {
                return false;
            }
            var health = unit.Modules.FindFirst<HealthModule>();
            if (health == null || unit.Template.BuildInfo == null)
            {
                return false;
            }
            var cost = unit.Template.BuildInfo.Cost;
            // Example: Health 0.6, cost 100, 25 material available. The repair needs ceil(40) =
            // 40, which is capped to 25, so missingLife becomes 0.25 and the heal is ceil(0.25 *
            // MaxHitpoints).
            var missingLife = (1.0f - health.Health);
            var deltaCost = (int)Math.Ceiling(missingLife * cost);
            var resources = Container.Unit.Resources;
            if (resources == null || !resources.Has("material", 0))
            {
                return false;
            }
            var avail = resources.GetValue("material");
            // When material is short, the repair is partial and all remaining material is spent.
            deltaCost = Math.Min(avail, deltaCost);
            // Missing life is recomputed from the capped cost so the heal matches what was
            // actually paid.
            missingLife = deltaCost / (float)cost;
            var deltaLife = (int)Math.Ceiling(missingLife * health.MaxHitpoints);
            
            resources.ChangeAmount("material", -1 * deltaCost);
            loaded.Locked = true;
            health.ApplyHeal(deltaLife);
            

            return true;
        }

        /// <summary>
        /// Prozentzahl der maximal mit diesem Container heilbar ist.
        /// 0 = gar nicht, 1 = voll
        /// </summary>
        public float GetMaxHealPercentage(Unit unit)
        {
            var loaded = GetLoadedUnit(unit.Id);
            if (loaded == null)
            {
                return 0;
            }
            var health = unit.Modules.FindFirst<HealthModule>();
            if (health == null || unit.Template.BuildInfo == null)
            {
                return 0;
            }
            var cost = unit.Template.BuildInfo.Cost;
            var missingLife = (1.0f - health.Health);
            var resources = Container.Unit.Resources;
            if (resources == null)
            {
                return 0;
            }
            // Unlike RepairUnit, this does not check Has("material") first.
            var avail = resources.GetValue("material");
                       
            // The result is capped at the missing health, so it never exceeds the amount needed to
            // reach full.
            float retVal = avail / (float)cost;
            if (retVal > missingLife)
            {
                retVal = missingLife;
            }
            return retVal;
        }




        /// <summary>
        /// Lädt die gegebene Einheit.
        /// </summary>
        public bool LoadUnit(Unit unit, bool locked = false)
        {
            // The unit is taken off the map before it is registered as cargo. LoadUnit itself does
            // not check capacity; callers use CanLoad for that.
            unit.RemoveFromMap();
            var loaded = new LoadedUnit();
            loaded.Id = unit.Id;
            loaded.Locked = locked;
            _loadedUnits.Add(loaded);

            Container.Unit.Manager.UnitLoadedUnit(Container.Unit, unit);
             // wenn wir einen container laden dann ist der in diesem container wieder container und wir müssen ggf sachen auspacken.
            var subContainer = unit.Modules.FindFirst<ContainerModule>();
            if (subContainer != null)
            {
                // wir wollen die geladenen units des subcontainers als sub units
                foreach (var subLoaded in subContainer._loadedUnits)
                {
                    _loadedUnits.Add(subLoaded);
                }
                // leeren
                subContainer._loadedUnits.Clear();                
            }
            FireLoadedUnitsChanged();
            return true;
        }
        

        /// <summary>
        /// Entlädt die Einheit auf dem Hex auf die Nachbarobere Position von der aus sie aufgerufen wurde.
        /// </summary>
        private bool UnloadUnit(Unit unit, Hex targetHex)
        {
            // Units that cannot move, locked or unknown units are rejected before they leave the
            // list or the map changes.
            if (unit == null || unit.Modules.FindFirst<MovementModule>() == null)
            {
                return false;
            }
            if (!RemoveUnit(unit))
            {
                return false;
            }            
            // der Vector an dem die Container ausgerichtet sind
            var dir = Container.Unit.Placement.Direction;
            var map = Container.Unit.Placement.Map;
            // bewegung initialisieren
            var movement = unit.Modules.FindFirst<MovementModule>();
            // The path is computed from the container's position before the unit is placed, then
            // animated from there.
            var path = movement.FindPath(Container.Unit.Placement.Position, targetHex);
            // auf der karte andocken
            unit.AddToMap(map, targetHex, dir);
            // Bewegung einleiten            
            if (path.Count() > 0)
            {
                movement.AnimateMoveOnPath(Container.Unit.Placement.Position, path);                
            }

            var actionm = unit.Modules.FindFirst<ActionModule>();
            if (actionm != null)
            {
                // An unloaded unit cannot act again in the same turn.
                actionm.UseAllActions();
            }
            return true;
        }

        /// <summary>
        /// gibt zurück ob wir eine Einheit direkt entladen können.
        /// </summary>        
        public bool RemoveUnit(Unit unit)
        {
            if (unit == null)
            {
                return false;
            }
            // gucken ob wir die einheit haben
            var loaded = _loadedUnits.FirstOrDefault(each => each.Id == unit.Id);

            // unit nicht gefunden.
            // laden noch gesperrt
            if (loaded == null || loaded.Locked)
            {
                return false;
            }
            _loadedUnits.Remove(loaded);
            return true;
        }


        #region IGameProcessorListener Members
        /// <summary>
        /// Interface-Methode von <see cref="Interfaces.IGameProcessorListener"/>.
        /// </summary>
        public void TurnStarted(Core.Game.Player player, bool isRestart)
        {
        }

        /// <summary>
        /// Interface-Methode von <see cref="Interfaces.IGameProcessorListener"/>.
        /// Geladene Einheiten wieder freigeben.
        /// </summary>
        public void TurnEnded(Core.Game.Player player)
        {
            // Locks are released at the end of any player's turn, not just the owner's.
            foreach (var lu in _loadedUnits)
            {
                lu.Locked = false;
            }
        }
        #endregion

        /// <summary>
        /// Interface-Methode von <see cref="IMapListener"/>.
        /// </summary>
        public void AddToMap(Map map, Hex field, SegmentDirection dir)
        {
            
        }

        /// <summary>
        /// Interface-Methode von <see cref="IMapListener"/>.
        /// </summary>
        public void MoveTo(Hex field, SegmentDirection dir)
        {            
            
        }

        /// <summary>
        /// Interface-Methode von <see cref="IMapListener"/>.
        /// </summary>
        public void RemoveFromMap()
        {
           
        }

        /// <summary>
        /// Interface-Methode von <see cref="IMapListener"/>.
        /// Zurückgeben einer Unit, falls diese direkt durch die Einnahme entfernt wird.
        /// </summary>
        public Unit OtherUnitMovedOnYou(Unit otherUnit)
        {
            if (CanLoad(otherUnit).Possible)
            {
                LoadUnit(otherUnit);
                // Returning the container signals that the moving unit was absorbed into it.
                return this.Container.Unit;
            }
            return null;
        }

        public override string ToString()
        {
            string s = "Container Module ";
            if (_loadedUnits != null)
            {
                foreach (var each in _loadedUnits)
                {
                    s += each.Id + ",";
                }
            }
            return s;
        }


        #region ITeamListener Members
        /// <summary>
        /// Bei Teamwechsel Subunits loyal mit wechseln.
        /// </summary>
        /// <param name="oldTeam"></param>
        /// <param name="newTeam"></param>
        public void ChangeTeam(int oldTeam, int newTeam)
        {            
            foreach (var lu in _loadedUnits)
            {
                // Cargo always follows the container into the new team.
                Container.Unit.Manager.ChangeTeam(Container.Unit.Manager.GetUnitById(lu.Id), newTeam);
            }
        }
        #endregion
    }
}
