/*
 * Keeps a unit's anchor hex and facing together with a set of hex offsets in unit-local space that
 * the unit occupies. It turns those offsets into map hexes by rotating them by the facing and
 * adding the anchor. On placement, every occupied hex registers the unit as a nav-layer blocker
 * and adds it to the unit layer. On removal or a move, those entries are taken out again. The
 * sign-in and sign-out steps do nothing until PlaceOnMap has supplied both layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Units
{
public class UnitPlacement
{
	private Unit _unit;
	private Hex _position = default(Hex);
	private SegmentDirection _direction;
	private Map _map;
	private UnitLayer _layer;
	private NavLayer _navLayer;
    public event EventHandler<UnitEventArgs.UnitEventArgs> PlacedOnMap;
    public event EventHandler<UnitEventArgs.UnitEventArgs> RemovedFromMap;
    private HashSet<Hex> _blockedHexes;
    public UnitPlacement (Unit unit, IEnumerable<Hex> blockedHexes)
	{
		_unit = unit;

        // a unit always blocks the passing of other units on its anchor hex (the hex the units position refers to)
        _blockedHexes = new HashSet<Hex>() { new Hex(0, 0) };

        // also add all custom blocked hexes
	    if (blockedHexes != null)
	    {
	        _blockedHexes.UnionWith(blockedHexes);
	    }
	}

    /// <summary>
    /// Computed lazily from the current position and facing, so each enumeration reflects any
    /// change made since.
    /// </summary>
    public IEnumerable<Hex> BlockedHexes
    {
        get { return GetBlockedHexesRelativeTo(_position); }
    }

    /// <summary>
    /// Uses the current facing with the given position.
    /// </summary>
    public IEnumerable<Hex> GetBlockedHexesRelativeTo(Hex position)
    {
        foreach (Hex localSpaceHex in _blockedHexes)
        {
            yield return LocalToGlobalHex(localSpaceHex, position, _direction);
        }
    }

    public IEnumerable<Hex> GetBlockedHexesRelativeTo(Hex position, SegmentDirection direction)
    {
        if (_blockedHexes != null)
        {
            foreach (Hex localSpaceHex in _blockedHexes)
            {
                yield return LocalToGlobalHex(localSpaceHex, position, direction);
            }
        }
    }

    /// <summary>
    /// Linear scan over the occupied map hexes.
    /// </summary>
    public bool IsBlocked(Hex field)
    {
        foreach (Hex blockedHex in BlockedHexes)
        {
            if (blockedHex == field)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The new offset reaches the nav and unit layers only the next time SignIn runs, through
    /// PlaceOnMap or SetPosition.
    /// </summary>
    public void AddBlockedHex(Hex localSpaceHex)
    {
        if (_blockedHexes == null)
        {
            _blockedHexes = new HashSet<Hex>();
        }
        _blockedHexes.Add(localSpaceHex);
    }

    public Hex LocalToGlobalHex(Hex localHex)
    {
        return LocalToGlobalHex(localHex, _position, _direction);
    }

    private Hex LocalToGlobalHex(Hex localHex, Hex referencePos, SegmentDirection referenceDirection)
    {
        NonOrthoCoordinates referencePosOffset = new NonOrthoCoordinates(referencePos);

        // convert local position to relative offset
        NonOrthoCoordinates relativeOffset = new NonOrthoCoordinates(localHex);
        // Rotates the local offset by the facing, turning the integer value of the direction into
        // a rotation count before the anchor is added.
        relativeOffset = NonOrthoCoordinates.Rotate(relativeOffset, (int)referenceDirection);

        // combine with reference position
        return new Hex(referencePosOffset + relativeOffset);
    }

    private void SignIn()
    {
        if (_navLayer == null || _layer == null)
        {
            return;
        }

        // Each occupied map hex registers the unit as a blocker, so NavLayer occupation queries
        // see it there.
        foreach (Hex field in BlockedHexes)
        {
            _navLayer.RegisterBlocker(field, _unit);
        }

        _layer.AddMultiple(_unit, BlockedHexes);

    }

    private void SignOut()
    {
        if (_navLayer == null || _layer == null)
        {
            return;
        }

        foreach (Hex field in BlockedHexes)
        {
            _navLayer.DeregisterBlocker(field, _unit);
        }

        // Removal from the unit layer uses the same hexes that SignIn added, because position and
        // facing have not changed yet.
        _layer.RemoveMultiple(_unit, BlockedHexes);
    }

    /// <summary>
    /// The layers must be stored before SignIn, which returns early while either is null; the event
    /// fires only after registration.
    /// </summary>
    public void PlaceOnMap(Map map, Hex field, SegmentDirection dir)
	{	
		_map = map;
		_layer = map.Units;
        _navLayer = map.Navigation;
		_position = field;
        _direction = dir;

        SignIn();

		if (PlacedOnMap != null) {
			PlacedOnMap (this, new UnitEventArgs.UnitEventArgs (_unit));
		}
	}

	public void RemoveFromMap ()
	{		
        SignOut();
        _layer = null;
		_map = null;

		if (RemovedFromMap != null) {
			RemovedFromMap (this, new UnitEventArgs.UnitEventArgs (_unit));
		}
	}

	//This changes the Units Placement it should only be used if the Unit does not currently move
	public void SetPosition (Hex pos, SegmentDirection dir) {
        // SignOut must run before position and facing change, because BlockedHexes is worked out
        // from them and must still name the old hexes.
        SignOut();
        _position = pos;
        _direction = dir;
        SignIn();
	}

	public Hex Position {
		get {
			return _position;
		}
	}

	public SegmentDirection Direction {
		get {
			return _direction;
		}
	}

	public Map Map {
		get {
			return _map;
		}
	}

	/// <summary>
	/// Depends only on the unit layer, which RemoveFromMap clears.
	/// </summary>
	public bool IsOnMap {
		get {
			return _layer != null;
		}
	}

	public int Team {
		get {
			return _unit.Team;
		}
	}

	public int GetDistance(Hex hex) {
		return _position.Distance (hex);
	}
	public int GetDistance(Unit targetUnit) {
		return GetDistance (targetUnit.Placement.Position);
	}

	/// <summary>
	/// Units on hexes next to the anchor hex; empty while off the map.
	/// </summary>
	public IEnumerable<Unit> GetNeighbours() {
		if (_layer != null) {
			return _layer.GetAdjacentData (_position);
		} else {
			return Enumerable.Empty<Unit>();
		}
	}
}
}
