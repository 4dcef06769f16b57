/*
 * Unit is one game piece built from a UnitTemplate. It holds a property set seeded with defaults
 * and template values, tags, an optional resource collection, auras and a ModuleContainer, and it
 * hands most behaviour to modules it finds by interface: map, turn, team, occupation and
 * game-state listeners. Orders go first to the built-in unit-effect handling and then to the
 * modules, and only top-level orders raise OrderReceived. Turn callbacks reach resources and
 * modules only on the owning team's turn. Hiding is refused while any enemy's sensor range covers
 * the unit's hex.
 */
using GalsaNia.BW.Game.Core.Game;
using static GalsaNia.BW.Game.Core.Layers.NavLayer;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using static GalsaNia.BW.Game.Core.Units.Weapons.Tool;
using GalsaNia.BW.Game.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Units
{
    public class Unit : IOrderExecuter, IGamestateListener, IBlocker, IDamageSource, IAuraSource, IRegistryEntry
    {
        /// <summary>
        /// Owns the map, hex and facing state. The map methods below change it and then notify the
        /// IMapListener modules.
        /// </summary>
        private UnitPlacement _unitPlacement;

        /// <summary>
        /// the most recently created unit, for ui controls, not to be used in game logic
        /// </summary>
        public static Unit LastCreated { get; private set; }

        public UnitTemplate Template { get; private set; }
        public string SquadName { get; set; }

        public int Team { get; private set; }
        public UnitManager Manager { get; private set; }
        public ModuleContainer Modules { get; private set; }
        public PropertySet Properties { get; private set; }
        public UnitPlacement Placement { get { return _unitPlacement; } }
        public ResourceCollection Resources { get; private set; }
        public bool IsOnTurn { get; private set; }
        public int Id { get; private set; }
        public TagCollection Tags { get; private set; }
        public string ArmorClass { get; private set; }

        public bool IsHidden { get; private set; }

        public event EventHandler<EventArgs> OrderVisualized;
        public event EventHandler<OrderEventArgs> OrderReceived;
        public event EventHandler<EventArgs> ActionPossible;
        public event EventHandler<AuraEventArgs> AuraAdded;
        public event EventHandler<AuraEventArgs> AuraRemoved;
        public event EventHandler<EventArgs> NoActionPossible;
        public event EventHandler<EventArgs> UnHighlightAllActions;
        public event EventHandler<DieEventArgs> Died;

        private AuraCollection _auras;
        /// <summary>
        /// Team of the player whose turn it is, recorded in TurnStarted, so ChangeTeam can
        /// recompute IsOnTurn without waiting for the next turn.
        /// </summary>
        private int _currentTeam;

        /// <summary>
        /// Looked up from Team on every access, so it follows a ChangeTeam at once.
        /// </summary>
        public Player OwnerPlayer { get { return Manager.GetPlayerByTeam(Team); } }

        /// <summary>
        /// just for compatibility to Projectiles in attack ranges...
        /// </summary>
        public int GetTeam () { return Team; }

        public Unit(int id, UnitManager manager, UnitTemplate template, int team)
        {
            Id = id;
            Team = team;
            Template = template;
            ArmorClass = template.ArmorClass;
            Properties = new PropertySet();
            _auras = new AuraCollection(Properties);
            _auras.AuraExpired += OnAuraExpired;
            _unitPlacement = new UnitPlacement(this, template.BlockedHexes);

            // Defaults applied before the template loop, so template values replace them; a
            // template sensorrange of 3 overrides the 1 set here.
            Properties.Set("attackpower", 1f);
            Properties.Set("armor", 0f);
            Properties.Set("blockCostPercentage", 0.25f);
            Properties.Set("sensorrange", 1f);
            Properties.Set("selfheal", 0f);

            foreach (string property in template.Properties.Keys)
                Properties.Set(property, template.Properties[property]);

            Tags = new TagCollection(template.Tags);

            Modules = new ModuleContainer(this);
            Modules.RegisterCallback<TransferResourcesOrder>(OnTransferResource);

            // Without template resources, Resources stays null, and every later use of it checks
            // for null first.
            if (template.Resources != null)
            {
                Resources = template.Resources.Clone();
            }

            LastCreated = this;
            // Manager is assigned only after the modules and resources are created, so those
            // earlier constructor steps run while Manager is still null.
            Manager = manager;
        }

        private void OnAuraExpired(object sender, AuraEventArgs e)
        {
            // The expired aura's args get this unit attached only when someone is subscribed to
            // AuraRemoved.
            if (AuraRemoved != null)
            {
                e.Unit = this;
                AuraRemoved(this, e);
            }
        }

        public void FireUnHighlightAllActions()
        {
            if (UnHighlightAllActions != null)
                UnHighlightAllActions(this, new EventArgs());
        }
        public void FireUnitDied(IDamageSource source)
        {
            if (Died != null)
            {
                Died(this, new DieEventArgs(this, source));
            }
        }

        /// <summary>
        /// Flags are only OR-ed in here, never cleared. Another unit of the same team may pass
        /// through unless this unit is tagged facility. A hidden enemy reports HIDDEN_UNIT, and
        /// every other unit, allied or neutral included, is blocked. For a null unit or this unit
        /// itself, only the modules add flags.
        /// </summary>
        public void GetOccupationFlags(Unit unit, Hex field, ref FieldOccupationFlags occupation)
        {
            if (unit != null && unit != this)
            {
                if (IsMyTeam(unit))
                {
                    if (Tags.Has("facility"))
                        occupation |= FieldOccupationFlags.BLOCKED;
                    else
                        occupation |= FieldOccupationFlags.PASSABLE_UNIT;
                }
                else if (IsHiddenFor(unit.Team))
                {
                    occupation |= FieldOccupationFlags.HIDDEN_UNIT;
                }
                else
                    occupation |= FieldOccupationFlags.BLOCKED;
            }

            // Modules add their own flags after the unit's flags, so a module can only widen the
            // occupation.
            foreach (IFieldOccupationProvider provider in Modules.Find<IFieldOccupationProvider>())
                provider.GetOccupationFlags(unit, field, ref occupation);
        }

        public void TurnStarted(Player player, bool isAfterLoad)
        {
            _currentTeam = player.Team;
            // IsOnTurn is updated on every player's turn, but the resource change and module hooks
            // run only on this unit's own turn and not after a load.
            IsOnTurn = _currentTeam == Team;
            if (player.Team == Team && !isAfterLoad)
            {
                if (Resources != null)
                {
                    Resources.ApplyChange();
                }
                foreach (IGameProcessorListener listener in Modules.Find<IGameProcessorListener>())
                    listener.TurnStarted(player, isAfterLoad);
            }
        }

        public void TurnEnded(Player player)
        {
            // if i'm the player ending the turn
            if (player.Team != Team)
                return;

            // Auras tick before the modules' TurnEnded hooks run.
            _auras.TurnEnded();

            foreach (IGameProcessorListener listener in Modules.Find<IGameProcessorListener>())
                listener.TurnEnded(player);
        }

        #region Update
        public void Update(float dtime)
        {
            Modules.Update(dtime);
        }
        #endregion Update

        #region I blocker implementation
        public void AddToMap(Map map, Hex field, SegmentDirection dir)
        {
            // Detaches first, so listeners and the Manager are told about the old position before
            // the unit is placed again.
            RemoveFromMap();

            _unitPlacement.PlaceOnMap(map, field, dir);
            foreach (IMapListener listener in Modules.Find<IMapListener>())
                listener.AddToMap(map, field, dir);
        }

        /// <summary>
        /// Unlike AddToMap, this does not check IsOnMap and does not remove the unit first.
        /// </summary>
        public void MoveTo(Hex field, SegmentDirection dir)
        {
            _unitPlacement.SetPosition(field, dir);
            foreach (IMapListener listener in Modules.Find<IMapListener>())
                listener.MoveTo(field, dir);

        }

        public void RemoveFromMap()
        {
            if (_unitPlacement.IsOnMap)
            {
                // Listeners run while the placement still holds the old position, and the Manager
                // is told last.
                foreach (IMapListener listener in Modules.Find<IMapListener>())
                    listener.RemoveFromMap();

                _unitPlacement.RemoveFromMap();
                Manager.RemovedFromMap(this);
            }
        }
        #endregion I blocker implementation

        #region Properties
        public string Name { get { return Template.Name; } }
        public string DisplayName { get { return Template.DisplayName; } }
        #endregion Properties

        #region Abilities
        public bool HasActiveAbilities()
        {
            // A unit counts as having abilities only if it has an ActionModule.
            return Modules.FindFirst<ActionModule>() != null;
        }

        public bool IsActive()
        {
            ActionModule action = Modules.FindFirst<ActionModule>();
            return action != null && action.IsActive();
        }
        #endregion Abilities

        #region Attributes
        public void ChangeTeam(int newTeam)
        {
            // Logged even when the team is unchanged; listeners are called only on a real change.
            Logger.Log("Change team from " + Team + " to " + newTeam, LogLevel.Log);
            if (Team != newTeam)
            {
                // Set against the team whose turn it is now, so a unit taken over during its new
                // owner's turn becomes active straight away.
                this.IsOnTurn = this._currentTeam == newTeam;
                int oldTeam = Team;
                Team = newTeam;

                foreach (ITeamListener listener in Modules.Find<ITeamListener>())
                    listener.ChangeTeam(oldTeam, newTeam);
            }
        }
        #endregion Attributes

        #region Stealth
        /// <summary>
        /// The field argument is used only for the enemy sensor check; a unit that is not on the
        /// map can never hide.
        /// </summary>
        public bool MayHideOn(Hex field)
        {
            if (!Placement.IsOnMap)
                return false;

            if (InSensorRangeOfEnemyUnit(field))
                return false;

            return true;
        }
        /// <summary>
        /// This unit is not excluded here, unlike in UnitsSensoringMe.
        /// </summary>
        public IEnumerable<Unit> UnitsInSensorRange()
        {
            return Manager.GetUnitsOnMap().Where(each => InSensorRange(each.Placement.Position));
        }
        public IEnumerable<Unit> UnitsSensoringMe()
        {
            return Manager.GetUnitsOnMap().Where(each => each != this && each.InSensorRange(Placement.Position));
        }
        public bool InSensorRangeOfEnemyUnit(Hex field)
        {
            // Only units the Manager counts as enemies are checked, so neutral or allied sensors
            // never stop a hide.
            foreach (Unit unit in Manager.GetUnitsOnMap())
            {
                if (IsEnemy(unit) && (unit.InSensorRange(field)))
                    return true;
            }
            return false;
        }
        public bool InSensorRange(Hex field)
        {
            // The sensor range is floored, so 2.7 becomes 2 and a hex at distance 2 is in range
            // but one at 3 is not.
            int range = (int)Math.Floor(Properties.Get("sensorrange"));
            if (Placement.GetDistance(field) <= range)
                return true;

            return false;
        }

        public void Hide()
        {
            // Repeat calls do nothing, and a hide attempt while an enemy is sensing the unit fails
            // without any error.
            if (IsHidden)
                return;

            if (!MayHideOn(Placement.Position))
                return;

            IsHidden = true;
            // The hidden tag mirrors IsHidden so tag-based logic sees the hidden state; UnHide
            // removes it.
            Tags.Add("hidden");
            VisualisationModule viz = Modules.FindFirst<VisualisationModule>();
            if (viz != null)
                viz.OnVisualizeHideStatus(true);
        }

        public void UnHide()
        {
            if (!IsHidden)
                return;

            IsHidden = false;
            Tags.Remove("hidden");
            VisualisationModule viz = Modules.FindFirst<VisualisationModule>();
            if (viz != null)
                viz.OnVisualizeHideStatus(false);
        }

        public bool IsHiddenFor(int team)
        {
            // Own-team and allied units always see the unit; only enemies are affected.
            return IsHidden && IsEnemy(team);
        }
        #endregion Stealth

        #region Relationships
        public bool IsEnemy(Unit otherUnit)
        {
            return IsEnemy(otherUnit.Team);
        }

        public bool IsEnemy(int team)
        {
            return Manager.AreEnemies(team, Team);
        }

        public bool IsAlly(Unit otherUnit)
        {
            return IsAlly(otherUnit.Team);
        }

        public bool IsAlly(int team)
        {
            return Manager.AreAllies(team, Team);
        }

        public bool IsMyTeam(Unit otherUnit)
        {
            return otherUnit.Team == Team;
        }

        public bool IsMyTeam(int team)
        {
            return team == Team;
        }

        public bool IsNeutral()
        {
            return Team == 0;
        }

        public FactionRelation GetFactionRelation(Unit targetUnit)
        {
            // Neutral is checked first, so a team-0 target is NEUTRAL even if the Manager calls it
            // an enemy; any non-enemy, allied or not, is FRIEND.
            if (targetUnit.IsNeutral())
                return FactionRelation.NEUTRAL;

            if (!IsEnemy(targetUnit))
                return FactionRelation.FRIEND;

            return FactionRelation.ENEMY;
        }
        #endregion Relationships

        #region Orders
        public bool ExecuteOrder(Order o)
        {
            bool executed = false;

            // The built-in effects run first; if one succeeds, the || short-circuit keeps the
            // order from reaching the modules. The die effect returns false, so its order still
            // goes on to the modules.
            if (o is UnitEffectOrder)
                executed = OnUnitEffect(o as UnitEffectOrder);

            executed = executed || Modules.ExecuteOrder(o);

            // Child orders stay silent; only the top-level order reports, and it passes whether
            // anything executed it.
            if (o.ParentOrder == null && OrderReceived != null)
                OrderReceived(this, new OrderEventArgs(o, executed));

            return executed;
        }

        /// <summary>
        /// Registered in the constructor as the module callback for TransferResourcesOrder. Both
        /// units need resource collections, the sender must hold the amount, and the target must
        /// already know the type, which is checked with Has(type, 0). Sending 4 of 10 leaves the
        /// sender with 6 and adds 4 to the target.
        /// </summary>
        private bool OnTransferResource(TransferResourcesOrder order)
        {
            Unit target = order.TargetUnit;
            if (target == null || target.Resources == null || Resources == null)
                return false;

            if (!Resources.Has(order.ResourceType, order.Amount))
                return false;

            if (!target.Resources.Has(order.ResourceType, 0))
                return false;

            Resources.ChangeAmount(order.ResourceType, -1 * order.Amount);
            target.Resources.ChangeAmount(order.ResourceType, order.Amount);
            return true;
        }
        #endregion Orders

        #region Aura
        internal bool HasAura(string p)
        {
            // Auras are looked up by source name.
            return _auras.GetBySource(p) != null;
        }

        internal void AddAura(Aura aura)
        {
            _auras.Add(aura);
            if (AuraAdded != null)
                AuraAdded(this, new AuraEventArgs(this, aura));
        }

        public void RemoveAura(Aura aura)
        {
            // AuraRemoved is raised even if the aura was not in the collection.
            _auras.Remove(aura);
            if (AuraRemoved != null)
                AuraRemoved(this, new AuraEventArgs(this, aura));
        }

        internal Aura RemoveAura(string auraName)
        {
            // Returns the removed aura, or null when no aura has that source, in which case no
            // event is raised.
            Aura aura = _auras.GetBySource(auraName);
            if (aura != null)
                RemoveAura(aura);
            return aura;
        }

        #endregion Aura

        #region Block Neighbours
        /// <summary>
        /// Counts this unit's neighbours on the attacker's team, not counting the attacker. With
        /// the attacker and two of its teammates adjacent, the result is 2.
        /// </summary>
        internal int GetBlockCount(Unit attacker)
        {
            int blockCount = 0;
            foreach (Unit neighbour in _unitPlacement.GetNeighbours())
            {
                if (neighbour != null && neighbour.IsMyTeam(attacker) && neighbour != attacker)
                    blockCount++;
            }
            return blockCount;
        }
        #endregion Block Neighbours

        #region IGameStateListener
        public void OnOrderVisualized(UnitOrderVisualisationEventArgs eventArgs)
        {
            // Every module is notified, not only listeners, and the unit's own event comes after
            // them.
            foreach (Module mod in Modules)
                mod.OnOrderVisualized(eventArgs);

            if (OrderVisualized != null)
                OrderVisualized(this, EventArgs.Empty);
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {
            // A missing hidden attribute means visible, which matches SaveGameState writing it
            // only when true.
            IsHidden = unitNode.GetAttribute("hidden", false);
            if (Resources != null)
            {
                Resources.LoadGameState(unitNode);
            }
            // Auras are rebuilt through the Manager's aura factory. Tags are restored last, after
            // the module listeners.
            _auras.LoadGameState(unitNode, Manager.AuraFactory);

            foreach (IGamestateListener listener in Modules.Find<IGamestateListener>())
                listener.LoadGameState(unitNode);

            Tags.Deserialize(unitNode, "tag", false);
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            if (IsHidden)
            {
                unitNode.SetAttribute("hidden", IsHidden);
            }
            if (Resources != null)
            {
                Resources.SaveGameState(unitNode);
            }
            _auras.SaveGameState(unitNode);

            foreach (IGamestateListener listener in Modules.Find<IGamestateListener>())
                listener.SaveGameState(unitNode);

            Tags.SaveTags(unitNode, "tag", false);
        }
        #endregion IGameStateListener

        public string UniqueID
        {
            get
            {
                // Id 42 gives "unit|42".
                return "unit|" + Id;
            }
        }

        internal float ModifyProperty(string ownerTag, string propertyName, float baseValue)
        {
            //ownerTag can be null, when effect applies for owner and triggering
            if (!string.IsNullOrEmpty(ownerTag))
                baseValue = Properties.ApplyMods(ownerTag + "." + propertyName, baseValue);

            return Properties.ApplyMods(propertyName, baseValue);
        }

        internal void Destroy()
        {
            Modules.Deinit();
        }

        public void TrackCombat(bool attacked)
        {
            // An attacker queues the attack effect and is reported to the Manager as having
            // fought; a defender only queues defend. Both gain 1 experience if they have an
            // ExperienceModule.
            if (attacked)
            {
                QueueUnitEffect("attack", this);
                Manager.UnitFought(this);
            }
            else
                QueueUnitEffect("defend", this);

            ExperienceModule exp = Modules.FindFirst<ExperienceModule>();
            if (exp != null)
                exp.GrantExperience(1);
        }

        public void AddToMap(Map map, Hex field)
        {
            // Keeps the current facing.
            AddToMap(map, field, _unitPlacement.Direction);
        }

        internal void QueueUnitEffect(string p, Unit triggeringUnit)
        {
            // Effects are queued through the Manager, not applied here.
            Manager.QueueUnitEffect(this, p, triggeringUnit);
        }

        /// <summary>
        /// receive direct order and execute it
        /// - modifiers are supplied not inside the effect object
        /// </summary>
        private bool OnUnitEffect(UnitEffectOrder unitEffectOrder)
        {
            // Effects are matched as exact strings, and any other effect returns false. stun
            // applies the stunned aura, takeover uses up all remaining actions and then switches
            // to the triggering unit's team, die raises Died, and remove runs module Deinit before
            // the Manager drops the unit.
            string effect = unitEffectOrder.Effect;
            Unit triggeringUnit = unitEffectOrder.TriggeringUnit;
            if (effect == "stun")
            {
                Manager.ApplyAuraOnUnit("stunned", this, true);
                return true;
            }
            else if (effect == "takeover")
            {
                ActionModule action = Modules.FindFirst<ActionModule>();
                if (action != null)
                    action.UseAllActions();

                // The takeover effect reads triggeringUnit.Team, so it needs a triggering unit.
                Manager.ChangeTeam(this, triggeringUnit.Team);
                return true;
            }
            else if (effect == "die")
            {

                FireUnitDied(triggeringUnit);
            }
            else if (effect == "remove")
            {
                Destroy();
                Manager.Remove(this);

                return true;
            }

            return false;
        }

        internal MovementModule.PathPruning GetPathPruning(Unit unit)
        {
            // Units that are visible to the mover never prune its path. For a hidden unit, the
            // first module with an answer other than None decides.
            if (!IsHiddenFor(unit.Team))
                return MovementModule.PathPruning.None;

            foreach (IFieldOccupationProvider occ in Modules.Find<IFieldOccupationProvider>())
            {
                MovementModule.PathPruning ret = occ.GetPathPruning(unit);
                if (ret != MovementModule.PathPruning.None)
                    return ret;
            }

            return MovementModule.PathPruning.StopBeforeMe;//StopOnMe is not possible, cause that would make the hidden unit "visible"
        }

        internal Unit OtherUnitMovedOnYou(Unit unit)
        {
            // The first module that returns a unit settles the clash. If none does, both units'
            // ids, template names and positions are logged and an exception is thrown.
            foreach (IMapListener listener in Modules.Find<IMapListener>())
            {
                Unit result = listener.OtherUnitMovedOnYou(unit);
                if (result != null)
                    return result;
            }
            string info = "";
            Unit me = this;
            Unit other = unit;
            info += "source unit is " + me.UniqueID + "(" + me.Template.Name + ") @" + me.Placement.Position + ", ";
            if (other != null)
                info += "target unit is " + other.UniqueID + "(" + other.Template.Name + ") @" + other.Placement.Position;
            Logger.Log(info, LogLevel.Log);
            throw new Exception("Field Already occupied: " + info);
        }

        internal void FireActionPossible()
        {
            if (ActionPossible != null)
            {
                ActionPossible(this, new EventArgs());
            }
        }
        /// <summary>
        /// Besides raising NoActionPossible, it also clears every action highlight.
        /// </summary>
        internal void FireNoActionPossible()
        {
            if (NoActionPossible != null)
                NoActionPossible(this, new EventArgs());

            FireUnHighlightAllActions();
        }

        public override string ToString()
        {
            // A template named Scout with Id 7 gives "Scout 7", with the position appended while
            // the unit is on the map.
            string text = Template.Name + " " + Id;
            if (Placement.IsOnMap)
                text += " " + Placement.Position;

            return text;
        }
    }
}
