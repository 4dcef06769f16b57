/*
 * Seam template for scattered decoration. The caller passes random values, and the methods map
 * them linearly into the configured ranges for prefab choice, scale, rotation, edge distance and
 * tangent placement. SupportsEdge tests a connection type against a bitmask.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class ScatterSeamTemplate : SeamTemplate
    {
        [Serializable]
        public class ScatterSeamObjectTemplate
        {
            public GameObject Prefab;
            public float MinScale;
            public float MaxScale;
            public float MinRotation;
            public float MaxRotation;
        }

        public ScatterSeamObjectTemplate[] Placables;

        public int Density = 1;
        public float MinTangentPlacement;
        public float MaxTangentPlacement;

        public float MinEdgeDistance;
        public float MaxEdgeDistance;

        public float VerticalOffset;
        public int SegmentConnectionMask;

        public SeamObject GetSeamObject(float rnd, float rndRot)
        {
            var typeCount = Placables.Count();
            // rnd in [0,1] selects a prefab type, and Min keeps rnd = 1 on the last type. For
            // example, with 3 types, rnd 0.5 gives 1.5, which selects type 1.
            var t = Math.Min(typeCount - 1, (int) (rnd * typeCount));
            var entry = Placables[t];

            var result = CreateSeamObject(entry.Prefab);
            // The fractional part of the scaled random value is reused for scale. In the example
            // above, 0.5 places the scale halfway between MinScale and MaxScale.
            var remainder = (rnd * typeCount) - t;
            result.Scale = entry.MinScale + (entry.MaxScale - entry.MinScale) * remainder;
            result.Rotation = entry.MinRotation + (entry.MaxRotation - entry.MinRotation) * rndRot;
            return result;
        }

        public float EdgeDistance(float rnd)
        {
            return MinEdgeDistance + (MaxEdgeDistance - MinEdgeDistance) * rnd;
        }

        public float TangentPlacement(float rnd)
        {
            return MinTangentPlacement + (MaxTangentPlacement - MinTangentPlacement) * rnd;
        }

        internal bool SupportsEdge(SegmentConnection segmentConnection)
        {
            // True when the connection shares any bit with the mask.
            return (SegmentConnectionMask & (long) segmentConnection) > 0;
        }
    }
}
