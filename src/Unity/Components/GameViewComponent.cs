/*
 * Maps viewport, screen, world and hex positions by casting a ray from the main camera onto the
 * horizontal plane through the origin. The world position found on that plane is then turned into
 * a hex with the component's hex edge. The corner properties apply this to the four viewport
 * corners, and GetVisibleArea bounds the resulting hexes. Every property access casts a new ray,
 * so the values follow the camera as it moves.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Terrain;
using Pixelpracht.Geometry2D;

namespace GalsaNia.BW.Game.Unity.Components;

public class GameViewComponent : GameComponent
{
    /// <summary>
    /// Viewport coordinates run from 0 to 1 with the origin at the bottom left, so (0, 1) is the
    /// top-left corner.
    /// </summary>
    public Vector3 TopLeftWorld => ViewToWorld(new Vector3(0, 1));

    public Vector3 BottomRightWorld => ViewToWorld(new Vector3(1, 0));

    public Vector3 BottomLeftWorld => ViewToWorld(new Vector3(0, 0));

    public Vector3 TopRightWorld => ViewToWorld(new Vector3(1, 1));


    public Hex TopLeftHex => GetHexAtViewPos(new Vector3(0, 1));

    public Hex BottomRightHex => GetHexAtViewPos(new Vector3(1, 0));

    public Hex BottomLeftHex => GetHexAtViewPos(new Vector3(0, 0));

    public Hex TopRightHex => GetHexAtViewPos(new Vector3(1, 1));


    /// <summary>
    /// The ray is intersected with the ground plane y = 0, and the point lies along the ray at the
    /// distance that Raycast reports.
    /// </summary>
    public Vector3 ViewToWorld(Vector3 viewPoint)
    {
        var plane = new Plane(Vector3.up, new Vector3());
        var ray = Camera.main!.ViewportPointToRay(viewPoint);

        plane.Raycast(ray, out var distance);
        return ray.GetPoint(distance);
    }

    public Vector3 ScreenToWorld(Vector3 screenPoint)
    {
        var plane = new Plane(Vector3.up, new Vector3());
        var ray = Camera.main!.ScreenPointToRay(screenPoint);

        plane.Raycast(ray, out var distance);
        return ray.GetPoint(distance);
    }

    public Vector3 HexToWorld(Hex hex)
    {
        return HexGrid.HexToWorldPos(hex, HexEdge);
    }

    /// <summary>
    /// The rectangle starts as a zero-size box at the top-left hex and grows to take in the other
    /// three corner hexes, so it covers a view that is tilted or skewed by perspective. Each corner
    /// property casts its own ray, so the top-left corner is computed twice.
    /// </summary>
    public Rectangle2D GetVisibleArea()
    {
        var rect = new Rectangle2D(TopLeftHex.X, TopLeftHex.Y, 0, 0);
        rect.Add(BottomRightHex.X, BottomRightHex.Y);
        rect.Add(BottomLeftHex.X, BottomLeftHex.Y);
        rect.Add(TopRightHex.X, TopRightHex.Y);
        rect.ApplyMargin(0, 1);
        return rect;
    }

    public Hex GetHexAtScreenPos(Vector3 screenPoint)
    {
        return GetHexAtWorldPos(ScreenToWorld(screenPoint));
    }

    public Hex GetHexAtViewPos(Vector3 viewPoint)
    {
        return GetHexAtWorldPos(ViewToWorld(viewPoint));
    }

    /// <summary>
    /// Uses HexEdge for the lookup, as HexToWorld does, so the two are inverses.
    /// </summary>
    public Hex GetHexAtWorldPos(Vector3 worldPos)
    {
        return HexGrid.WorldToHex(worldPos, HexEdge);
    }
}
