/*
 * Runs a unit's interactions with other units (attacks, conquests, heals and self-interactions)
 * through interact and effect orders registered with the module container. An interact order moves
 * through the phases Init, Pre, Main, Post and Close, and NextPhase hands the same order and
 * context to the InteractModule of the unit owning the next phase: the target for Pre first
 * strikes and Post counterattacks, the executer for Main and Close. CloseOrderPhase advances a
 * phase when it produced nothing to show, or from OnOrderVisualized once an attack, conquest or
 * heal has been visualized. Reactions are capped by a shootback count refreshed at turn end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules                                                                    
{
    /// <summary>
    /// As a turn and gamestate listener, TurnEnded resets the shootback count and
    /// Load/SaveGameState persist it together with the tool state.
    /// </summary>
    public class InteractModule : Module, 
        Interfaces.IGameProcessorListener, 
        Interfaces.IGamestateListener
    {
        /// <summary>
        /// Raised after each successful tool use, reactions included, with IsReaction telling them
        /// apart; attack damage has already been applied when it fires.
        /// </summary>
        public event EventHandler<InteractWithUnitEventArgs> InteractWithUnit;

        public ToolCollection Tools
        {
            get;
            set;
        }

        /// <summary>
        /// Reactions still allowed this turn. Zero blocks every first strike and counterattack; a
        /// unit without a "shootbacks" property keeps the default zero, and a negative value is
        /// never decremented, so it never runs out.
        /// </summary>
        public int CurrentShootbacks
        {
            get;
            private set;
        }

        /// <summary>
        /// Drawn on when an attack result is determined in useToolOn.
        /// </summary>
        public IRandomSource RandomSource 
        {
            get;
            set;
        }

        ActionModule _actionModule;
        /// <summary>
        /// The interact order this unit is executing or, on a target unit, the order it is reacting
        /// to between Pre and Post; only one may be in progress at a time.
        /// </summary>
        UnitInteractOrder _currentInteractOrder;
        /// <summary>
        /// Health snapshot shared with every unit taking part in the current order, taken once when
        /// the order starts.
        /// </summary>
        InteractContext _currentInteractContext;
        /// <summary>
        /// Limits a unit to one reaction per interact order.
        /// </summary>
        bool _hadOpportunityAttackThisOrder;
        /// <summary>
        /// Effect order whose opportunity attack is still under way; released in CloseOrderPhase.
        /// </summary>
        UnitEffectOrder _currentEffectOrder;

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            _actionModule = moduleContainer.FindFirst<ActionModule>();

            Container.RegisterCallback<UnitInteractOrder>(ExecuteInteractOrder);
            Container.RegisterCallback<UnitEffectOrder>(ExecuteUnitEffectOrder);

            // NOTE: _currentInteractOrder is not saved in gamestate
            //       because it is a pending order
            RefreshShootbacks();
        }

        public override void Deinit()
        {
            Logger.Log("Deinit");
            // Only the executing unit releases the interact order's Pending flag, since target
            // units hold the same order object during Pre and Post.
            if ((_currentInteractOrder != null) && (_currentInteractOrder.Executer == Container.Unit))
            {
                _currentInteractOrder.Pending = false;
            }

            if (_currentEffectOrder != null)
            {
                _currentEffectOrder.Pending = false;
            }
            base.Deinit();
        }

        public IUnitSkill[] GetSkills()
        {
            List<IUnitSkill> ret = new List<IUnitSkill>(); 
            // Every skill provider in the container appends to one shared list, in the order Find
            // returns them.
            foreach (IUnitSkillProvider skillProvider in Container.Find<IUnitSkillProvider>())
            {
                skillProvider.CollectSkills(ret);
            }
            return ret.ToArray();
        }

        public void TurnStarted(Player player, bool isRestart)
        {
        }

        /// <summary>
        /// Refills shootbacks on every turn end, for any player, because the player argument is not
        /// checked.
        /// </summary>
        public void TurnEnded(Player player)
        {
            RefreshShootbacks();
        }

        public CanInteractResult CanInteractWith(Unit mouseOverUnit)
        {
            // For a self-target the first provider that reports Possible wins; otherwise the last
            // provider's refusal is returned, or (false, NONE) when there are no providers.
            if (mouseOverUnit == Container.Unit )
            {
                CanInteractResult canInteract = new CanInteractResult(false, CannotInteractReason.NONE);
                foreach (IUnitSelfInteractionProvider provider in Container.Find<IUnitSelfInteractionProvider>())
                {
                    canInteract = provider.CanSelfInteract();
                    if (canInteract.Possible)
                    {
                        return canInteract;
                    }
                }
                return canInteract;
            }
            return CanUseTool(mouseOverUnit);
        }

        public bool CanAttack(Unit targetUnit, bool considerAction)
        {
            return CanAttack(targetUnit, targetUnit.Placement.Position, considerAction);
        }

        public bool CanAttack(Unit targetUnit, Hex targetPosition, bool considerAction)
        {
            Tool tool = Tools.FindTool( Container.Unit, Container.Unit.Placement.Position, targetUnit, targetPosition, Container.Unit.Resources, Tool.InteractionType.ATTACK);
            if (tool == null)
            {
                return false;
            }
            // Without considerAction only the existence of an attack tool for the two positions
            // matters.
            if (considerAction)
            {
                if ((_actionModule == null) || (!_actionModule.HasAction(tool.ActionCost)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up the attacker's attack tool in this module's tools, using the positions recorded
        /// in the result, and lets that weapon evaluate it.
        /// </summary>
        internal void EvalAttackResult(AttackResult result)
        {
            Tool tool = Tools.FindTool(result.Attacker, result.AttackPosition, result.Defender, result.DefendPosition, result.Attacker.Resources, Tool.InteractionType.ATTACK);
            Weapon weapon = tool as Weapon;
            if (tool != null)
            {
                weapon.EvalAttackResult(result);
            }
        }

        public bool HasFirstStrike()
        {
            return Container.Unit.Tags.Has("firststrike");
        }

        /// <summary>
        /// Builds a fresh health snapshot of both units, unlike OpportunityAttack, which reuses the
        /// running order's context.
        /// </summary>
        public bool ExecuteOpportunityAttack(Unit defender)
        {
            InteractContext context = new InteractContext()
            {
                AttackerHealth = GetHealth(Container.Unit),
                DefenderHealth = GetHealth(defender)
            };
            return ExecuteOpportunityAttack(defender, context);
        }

        /// <summary>
        /// Neither shootbacks nor actions are consumed here; CanAttack is called with
        /// considerAction false, so only the existence of an attack tool is checked before the tool
        /// lookup.
        /// </summary>
        public bool ExecuteOpportunityAttack(Unit defender, InteractContext context)
        {
            if (!CanAttack(defender, false))
            {
                return false;
            }
            Tool opportunityTool = Tools.FindTool(Container.Unit, defender, Container.Unit.Resources, Tool.InteractionType.ATTACK);
            if (opportunityTool == null)
            {
                return false;
            }
            bool success = useToolOn(defender, opportunityTool, context, true);
            Logger.Log("opportunity attack success: " + success);
            return success;
        }


        /// <summary>
        /// Reaction of a target unit during an order: first strike in Pre, counterattack in Post.
        /// It needs a defender, no earlier reaction in this order and a nonzero shootback count.
        /// </summary>
        bool OpportunityAttack(Unit defender)
        {
            if (defender == null)
            {
                return false;
            }
            if (_hadOpportunityAttackThisOrder)
            {
                return false;
            }
            if (CurrentShootbacks == 0)
            {
                return false;
            }
            // The health snapshot is mirrored because the reacting unit is now the attacker: a
            // context with AttackerHealth 0.8 and DefenderHealth 0.5 gives AttackerHealth 0.5 and
            // DefenderHealth 0.8.
            InteractContext context = new InteractContext()
            {
                AttackerHealth = _currentInteractContext.DefenderHealth,
                DefenderHealth = _currentInteractContext.AttackerHealth
            };
            bool success = ExecuteOpportunityAttack(defender, context);
            if (success == true)
            {
                _hadOpportunityAttackThisOrder = true;
                if (CurrentShootbacks > 0)
                {
                    CurrentShootbacks--;
                }
            }
            return success;
        }

        bool InteractWith(Tool tool, Unit targetUnit)
        {
            if (tool == null)
            {
                return false;
            }

            if (!_actionModule.HasAction(tool.ActionCost))
            {
                return false;
            }

            // The action is spent only after the tool was used, so a failed use costs nothing.
            if (useToolOn(targetUnit, tool, _currentInteractContext, false))
            {
                // For attack tools both units record the combat, the executer with true and the
                // target with false.
                if ((tool.InteractionTypes & Tool.InteractionType.ATTACK) == Tool.InteractionType.ATTACK)
                {
                    if (Container != null)
                    {
                        Container.Unit.TrackCombat(true);
                    }
                    targetUnit.TrackCombat(false);
                }
                _actionModule.UseAction(tool.ActionCost);

                return true;
            }
            return false;
        }

        bool useToolOn(Unit targetUnit, Tool tool, InteractContext context, bool isReaction)
        {
            // Use returns null when the tool cannot be applied, which reports failure without
            // raising the event.
            InteractWithUnitEventArgs e = tool.Use(Container.Unit, targetUnit, context);
            if (e == null)
            {
                return false;
            }
            e.IsReaction = isReaction;
            // Damage is rolled through RandomSource and applied to the defender's HealthModule at
            // once, before listeners see the event; a defender without one takes no damage here.
            if (e is AttackUnitEventArgs)
            {
                AttackUnitEventArgs atkArgs = e as AttackUnitEventArgs;
                HealthModule healthModule = atkArgs.AttackResult.Defender.Modules.FindFirst<HealthModule>();
                if (healthModule != null)
                {
                    healthModule.ApplyDamage(atkArgs.Unit, atkArgs.AttackResult.Determine( this.RandomSource));
                }
            }
            FireInteractWithUnit(e);
            return true;
        }

        void FireInteractWithUnit(InteractWithUnitEventArgs args)
        {
            if (InteractWithUnit != null)
            {
                InteractWithUnit(this, args);
            }
        }

        CanInteractResult CanUseTool(Unit targetUnit)
        {
            return CanUseTool(targetUnit, targetUnit.Placement.Position);
        }

        CanInteractResult CanUseTool(Unit targetUnit, Hex targetPosition)
        {
            // Only the first tool able to act on the target is considered; its action cost then
            // decides whether this unit can pay for it now.
            CanInteractResult result = Tools.GetFirstCanInteractResult( Container.Unit, targetUnit, Container.Unit.Resources, Tool.InteractionType.ANY);
        
            if (!result.Possible)
            {
                return result;
            }

            // An ActionCost outside Attack, Move and Joker has no own reason and reports NONE.
            if (!_actionModule.HasAction(result.Tool.ActionCost))
            {
                switch (result.Tool.ActionCost)
                {
                    case ActionType.Attack: return new CanInteractResult(false, CannotInteractReason.NO_ATTACK_ACTION);
                    case ActionType.Move: return new CanInteractResult(false, CannotInteractReason.NO_MOVE_ACTION);
                    case ActionType.Joker: return new CanInteractResult(false, CannotInteractReason.NO_JOKER_ACTION);
                    default: return new CanInteractResult(false, CannotInteractReason.NONE);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the new phase onto the shared order before the hand-off, so a failed hand-off
        /// still leaves the order in that phase: when Init hands Pre to a target without an
        /// InteractModule, the false result makes HandleOrder call CloseOrderPhase, which sees Pre
        /// and moves on to Main for the executer.
        /// </summary>
        internal bool NextPhase(UnitInteractOrder.UnitInteractPhase newPhase, Unit nextUnit)
        {
            _currentInteractOrder.Phase = newPhase;
            if (nextUnit == null)
            {
                return false;
            }
            
            InteractModule nextUnitInteractModule = nextUnit.Modules.FindFirst<InteractModule>();
            if (nextUnitInteractModule == null)
            {
                return false;
            }
            nextUnitInteractModule.HandleOrder(_currentInteractOrder, _currentInteractContext);
            return true;
        }


        private float GetHealth(Unit unit)
        {
            HealthModule defenderHealthModule = unit.Modules.FindFirst<HealthModule>();
            if (defenderHealthModule != null)
            {
                return defenderHealthModule.Health;
            }
            else
            {
                // units without health module are assumed to have maximum health.
                return 1;
            }
        }


        /// <summary>
        /// Runs one phase on the unit the order was handed to. success means an action started
        /// whose visualization will later call CloseOrderPhase; when nothing happened,
        /// CloseOrderPhase runs at once so the order keeps advancing.
        /// </summary>
        void HandleOrder(UnitInteractOrder o, InteractContext context)
        {
            bool success = false;
            if (o.Phase == UnitInteractOrder.UnitInteractPhase.Init)
            {
                // Init runs on the executer: a self-target skips the target's Pre and goes
                // straight to Main.
                if (_currentInteractOrder.TargetUnit == Container.Unit)
                {
                    success = NextPhase(UnitInteractOrder.UnitInteractPhase.Main, _currentInteractOrder.TargetUnit);
                }
                else
                {
                    success = NextPhase(UnitInteractOrder.UnitInteractPhase.Pre, _currentInteractOrder.TargetUnit);
                }
            }
            else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Pre)
            {
                // Pre runs on the target, which adopts the order and context so its own
                // CloseOrderPhase and NextPhase can carry them on.
                _currentInteractOrder = o;
                _currentInteractContext = context;
                _hadOpportunityAttackThisOrder = false;
                if (HasFirstStrike())
                {
                    success = OpportunityAttack(o.Executer as Unit);
                }
            }
            else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Main)
            {
                Tool tool = Tools.FindTool(Container.Unit, o.TargetUnit, Container.Unit.Resources, Tool.InteractionType.ANY);
                success = InteractWith(tool, o.TargetUnit);
            }
            else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Post)
            {
                // Post runs on the target, so the names are swapped: the original executer is the
                // one being counterattacked. The counterattack happens only if the executer has no
                // tool against this unit or its tool allows opportunity attacks, and this unit has
                // a HealthModule with hitpoints left.
                Unit defender = o.Executer as Unit;
                Unit attacker = o.TargetUnit;
                InteractModule defendInteractModule = defender.Modules.FindFirst<InteractModule>();
                Tool defenderTool = defendInteractModule.Tools.FindTool(defender, attacker, defender.Resources, Tool.InteractionType.ANY);
                if ((defenderTool == null) || (defenderTool.AllowsOpportunityAttack))
                {
                    HealthModule attackerHealthModule = attacker.Modules.FindFirst<HealthModule>();
                    if ( (attackerHealthModule != null) && (attackerHealthModule.Hitpoints > 0))
                    {
                        Logger.Log(attacker.ToString() + " counterattacks " + defender.ToString() + " while having " + attackerHealthModule.Hitpoints);
                        success = OpportunityAttack(defender);
                    }
                }
            }
            else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Close)
            {
                // Close runs on the executer and ends the order, releasing Pending.
                success = true;
                _currentInteractContext = null;
                _currentInteractOrder.Pending = false;
                _currentInteractOrder = null;
            }

            if (!success)
            {
                CloseOrderPhase();
            }
        }

        bool ExecuteInteractOrder(UnitInteractOrder o)
        {
            // Re-entry with the same order is allowed; any other order while one is in progress
            // throws.
            if ( (_currentInteractOrder != null) && (_currentInteractOrder != o))
            {
                throw new Exception( "Cannot execute an order while another one is handled " + _currentInteractOrder.GetType() + " " + _currentInteractOrder.Id.ToString());
            }
            if (o.TargetUnit == null)
            {
                Unit source = o.Executer as Unit;
                string msg = "wrong interact order " + o.Id;
                msg = msg + " source unit is " + source.UniqueID + "(" + source.Template.Name + ") @" + source.Placement.Position;
                msg = msg + " target unit is NULL ";
                Logger.Log(msg);
                return false;
            }
            CanInteractResult result = CanInteractWith(o.TargetUnit);
            if (!result.Possible)
            {
                Unit source = o.Executer as Unit;
                Unit target = o.TargetUnit;
                string msg = "wrong interact order " + o.Id;
                msg = msg + " source unit is " + source.UniqueID + "(" + source.Template.Name + ") @" + source.Placement.Position;
                msg = msg + " target unit is " + target.UniqueID + "(" + target.Template.Name + ") @" + target.Placement.Position;
                msg = msg + " Reason is " + result.Reason;
                Logger.Log(msg);
                return false;
            }
            // A self-interaction handled by a provider finishes here without starting the phase
            // sequence; if none handles it, the order still goes through the phases.
            if (o.TargetUnit == Container.Unit)
            {
                //this unit interacts with itself: 
                foreach (IUnitSelfInteractionProvider provider in Container.Find<IUnitSelfInteractionProvider>())
                {
                    if (provider.SelfInteract())
                    {
                        return true;
                    }
                }
            }

            // Health is sampled once per order; reactions later reuse these values mirrored.
            _currentInteractContext = new InteractContext();
            _currentInteractContext.AttackerHealth = GetHealth(Container.Unit);
            _currentInteractContext.DefenderHealth = GetHealth(o.TargetUnit);

            _currentInteractOrder = o;
            // Pending stays true until the executer handles Close or the module is deinitialized.
            _currentInteractOrder.Pending = true;
            HandleOrder( _currentInteractOrder, _currentInteractContext);
            return true;
        }

        /// <summary>
        /// Advances the current interact order from the phase it is in: Pre goes to Main on the
        /// executer, Main to Post on the target (or Close for a self-target), and Post to Close on
        /// the executer. A failed hand-off recurses to skip that phase; Init and Close are not
        /// advanced here. Any pending effect order is released on every call.
        /// </summary>
        void CloseOrderPhase()
        {
            if (_currentInteractOrder != null)
            {
                UnitInteractOrder o = _currentInteractOrder;
                bool success = true;
                if (o.Phase == UnitInteractOrder.UnitInteractPhase.Pre)
                {
                    success = NextPhase(UnitInteractOrder.UnitInteractPhase.Main, o.Executer as Unit);
                }
                else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Main)
                {
                    if (o.TargetUnit == Container.Unit)
                    {
                        // the unit interacted with itself:
                        success = NextPhase(UnitInteractOrder.UnitInteractPhase.Close, o.TargetUnit);
                    }
                    else
                    {
                        success = NextPhase(UnitInteractOrder.UnitInteractPhase.Post, o.TargetUnit);
                    }
                }
                else if (o.Phase == UnitInteractOrder.UnitInteractPhase.Post)
                {
                    success = NextPhase(UnitInteractOrder.UnitInteractPhase.Close, o.Executer as Unit);
                    // The target clears its own state only after NextPhase, which still reads
                    // _currentInteractOrder.
                    _currentInteractContext = null;
                    _currentInteractOrder = null;
                    _hadOpportunityAttackThisOrder = false;
                }

                if (!success)
                {
                    CloseOrderPhase();
                }
            }
            if (_currentEffectOrder != null)
            {
                _currentEffectOrder.Pending = false;
                _currentEffectOrder = null;
            }
        }

        void RefreshShootbacks()
        {
            // Without the property the count keeps its previous value, zero on the first Init.
            if (Container.Unit.Properties.Has("shootbacks"))
            {
                CurrentShootbacks = (int)Container.Unit.Properties.Get("shootbacks");
            }
        }

        public override void OnOrderVisualized(UnitOrderVisualisationEventArgs eventArgs)
        {
            if ((Container != null) && (Container.Unit != null))
            {
                Logger.Log("On Order visualized " + eventArgs.GetType() + " handled by " + Container.Unit.ToString());
            }
            else
            {
                Logger.Log("On Order visualized " + eventArgs.GetType() + ".");
            }

            // Only attack, conquest and heal visualizations advance the order; other kinds leave
            // it in its phase.
            if (eventArgs is AttackUnitEventArgs)
            {
                AttackUnitEventArgs atkArgs = eventArgs as AttackUnitEventArgs;
                if (!string.IsNullOrEmpty(atkArgs.Tool.EffectOnOpponent))
                {
                    // Effects named on the tool are queued with this unit as their source, on the
                    // target and on this unit itself.
                    atkArgs.TargetUnit.QueueUnitEffect(atkArgs.Tool.EffectOnOpponent, Container.Unit);
                }
                if (!string.IsNullOrEmpty(atkArgs.Tool.EffectOnSelf))
                {
                    Container.Unit.QueueUnitEffect(atkArgs.Tool.EffectOnSelf, Container.Unit);
                }
                CloseOrderPhase();
            }
            else if (eventArgs is ConquerUnitEventArgs)
            {
                ConquerUnitEventArgs cqArgs = eventArgs as ConquerUnitEventArgs;
                Unit conqueree = cqArgs.TargetUnit;
                ConquerableModule conquerModule = conqueree.Modules.FindFirst<ConquerableModule>();
                if (conquerModule != null)
                {
                    // The conquering unit's team and the power from the event decide the conquest.
                    conquerModule.Conquer(cqArgs.Unit.Team, cqArgs.ConquerPower);
                }
                CloseOrderPhase();
            }
            else if (eventArgs is HealUnitEventArgs)
            {
                HealUnitEventArgs healArgs = eventArgs as HealUnitEventArgs;
                HealthModule healthModule = healArgs.TargetUnit.Modules.FindFirst<HealthModule>();
                if (healthModule != null)
                {
                    healthModule.ApplyHeal(healArgs.GetHealAmount());
                }
                CloseOrderPhase();
            }
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer interactNode = unitNode.GetChildNode("interact");
            if (interactNode != null)
            {
                if (Container.Unit.Properties.Has("shootbacks"))
                {
                    // -1 marks a missing attribute, which keeps the count set from the property.
                    int shootbacks = interactNode.GetAttribute<int>("shootbacks", -1);
                    if (shootbacks != -1)
                    {
                        CurrentShootbacks = shootbacks;
                    }
                }
                Tools.LoadGameState(interactNode);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            // && binds tighter than ||, so the node is written when the unit has the property and
            // the shootback count differs from it, or whenever the tools report changes; the count
            // is always written into the node.
            if ( 
                (Container.Unit.Properties.Has("shootbacks"))
                &&
                (CurrentShootbacks != (int)Container.Unit.Properties.Get("shootbacks"))
                ||
                Tools.HasChanges())
            {
                IGraphSerializer interactNode = unitNode.CreateChildNode("interact");
                interactNode.SetAttribute("shootbacks", CurrentShootbacks);
                Tools.SaveGameState(interactNode);
            }
        }

        internal void ActivateTool(string toolName)
        {
            Tools.SetActive(toolName, true);
        }

        /// <summary>
        /// Effect orders make this unit reveal itself and strike the unit that triggered the effect
        /// through ExecuteOpportunityAttack, which uses no shootbacks or actions. sneakattack acts
        /// only for units tagged "sneakattack"; bombattack has no such condition. The effect order
        /// stays Pending until the next CloseOrderPhase, and is released at once when the attack
        /// fails.
        /// </summary>
        bool ExecuteUnitEffectOrder(UnitEffectOrder o)
        {
            if ((o.Effect == "sneakattack") && (Container.Unit.Tags.Has("sneakattack")))
            {
                if (o.TriggeringUnit != null)
                {
                    if ((Container != null) && (Container.Unit != null))
                    {
                        Logger.Log("ExecuteUnitEffectOrder " + o.Effect + " handled by " + Container.Unit.ToString());
                    }
                    else
                    {
                        Logger.Log("ExecuteUnitEffectOrder " + o.Effect + ".");
                    }
                    Container.Unit.UnHide();
                    _currentEffectOrder = o;
                    _currentEffectOrder.Pending = true;
                    bool result = ExecuteOpportunityAttack(o.TriggeringUnit);
                    if (!result)
                    {
                        _currentEffectOrder.Pending = false;
                        _currentEffectOrder = null;
                    }
                    return result;
                }
            }

            if (o.Effect == "bombattack")
            {
                if (o.TriggeringUnit != null)
                {
                    if ((Container != null) && (Container.Unit != null))
                    {
                        Logger.Log("ExecuteUnitEffectOrder " + o.Effect + " handled by " + Container.Unit.ToString());
                    }
                    else
                    {
                        Logger.Log("ExecuteUnitEffectOrder " + o.Effect + ".");
                    }
                    Container.Unit.UnHide();
                    _currentEffectOrder = o;
                    _currentEffectOrder.Pending = true;
                    bool result = ExecuteOpportunityAttack(o.TriggeringUnit);
                    if (!result)
                    {
                        _currentEffectOrder.Pending = false;
                        _currentEffectOrder = null;
                    }
                    return result;
                }
            }
            // Any other effect, or a missing triggering unit, is declined.
            return false;
        }
    }
}
