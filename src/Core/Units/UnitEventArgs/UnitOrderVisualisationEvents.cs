/*
 * Event argument types that describe an order's visual side for one unit, the kind
 * Module.OnOrderVisualized receives. Hide-status events carry a flag, and interaction events add a
 * target unit and a tool. Attack events take the target and tool from the attack result's Defender
 * and Weapon.
 */
using System;
using System.Linq;
using UnityEngine;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Weapons;

using Pixelpracht.Geometry2D;


namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    /// <summary>
    /// Base class for visual orders.
    /// </summary>
    public class UnitOrderVisualisationEventArgs : UnitEventArgs
    {
        public UnitOrderVisualisationEventArgs(Unit unit) : base(unit) { }
    }

    /// <summary>
    /// Command the respective unit's module to hide itself from vision.
    /// </summary>
    public class VisualizeHideStatusEventArgs : UnitOrderVisualisationEventArgs
    {
        /// <summary>
        /// Requested hide state.
        /// </summary>
        public bool state;

        public VisualizeHideStatusEventArgs(Unit unit, bool state) : base(unit) 
        {
            this.state = state;
        }
    }

    /// <summary>
    /// Gives orders to the involved unit's visual representation / -handler.
    /// </summary>
    public class InteractWithUnitEventArgs : UnitOrderVisualisationEventArgs
    {
        public Unit TargetUnit;
        public Tool Tool;
        /// <summary>
        /// The constructors do not set this field, so it stays false unless the caller assigns it.
        /// </summary>
        public Boolean IsReaction;

        public InteractWithUnitEventArgs(Unit sourceUnit, Unit targetUnit, Tool tool) : base(sourceUnit)
        {
            this.TargetUnit = targetUnit;
            this.Tool = tool;
        }
    }

    public class AttackUnitEventArgs : InteractWithUnitEventArgs
    {
        public AttackResult AttackResult;

        /// <summary>
        /// Target and tool come from result.Defender and result.Weapon, so both fields agree with
        /// AttackResult.
        /// </summary>
        public AttackUnitEventArgs(Unit attacker, AttackResult result) : base(attacker, result.Defender, result.Weapon)
        {
            this.AttackResult = result;
        }
    }
}
