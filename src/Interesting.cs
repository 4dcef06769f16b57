/*
 * An empty class, Interesting, whose only member is a parameterless constructor with no statements
 * in its body.
 */
using LitJson;
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;
using Random = UnityEngine.Random;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

public class Interesting
{
    public Interesting()
    {

    }
}
