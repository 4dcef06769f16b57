using Geometry2D.PathFinding;
using Geometry2D.PathFinding.CostEvaluators;
using LitJson;
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Actions.SystemActions;
using GalsaNia.BW.Game.Core.Actions.Values.Base;
using GalsaNia.BW.Game.Core.Actions.Values.Variables;
using GalsaNia.BW.Game.Core.Battleground.Handling;
using GalsaNia.BW.Game.Core.Battleground.Handling.MinimapIndicators;
using GalsaNia.BW.Game.Core.Battleground.NavigationAgents;
using GalsaNia.BW.Game.Core.Battleground.Projectiles;
using GalsaNia.BW.Game.Core.Battleground.Projectiles.Base;
using GalsaNia.BW.Game.Core.Battleground.Projectiles.Modules;
using GalsaNia.BW.Game.Core.Battleground.Projectiles.Modules.View;
using GalsaNia.BW.Game.Core.Buildings.Actions;
using GalsaNia.BW.Game.Core.Drawables.Base;
using GalsaNia.BW.Game.Core.Effects;
using GalsaNia.BW.Game.Core.Effects.Buffs.Modules;
using GalsaNia.BW.Game.Core.Effects.Buffs.Modules.Triggers;
using GalsaNia.BW.Game.Core.Effects.Modules;
using GalsaNia.BW.Game.Core.Effects.Modules.Args;
using GalsaNia.BW.Game.Core.Effects.Modules.Triggers;
using GalsaNia.BW.Game.Core.Goals;
using GalsaNia.BW.Game.Core.Goals.Actions;
using GalsaNia.BW.Game.Core.Handling;
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;
using ValueType = GalsaNia.BW.Game.Core.Actions.ValueType;
using Random = UnityEngine.Random;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Checks;
using GalsaNia.BW.Game.Core.DamageTypes;
using GalsaNia.BW.Game.Core.Tutorial;
using GalsaNia.BW.Game.Core.Effects.Modules.Triggers.CommandCenterEvents;
using GalsaNia.BW.Game.Core.Orders.ActionOrders;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

/// <summary>
/// Has no members or behaviour; the using directives only make those namespaces visible in this
/// file.
/// </summary>
public class Interesting
{
    public Interesting()
    {

    }
}
