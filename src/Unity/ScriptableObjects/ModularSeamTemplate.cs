/*
 * Seam template that picks a prefab by connection type and turns it into a seam object at scale 1.
 * The object's rotation comes from a segment or corner direction, with each direction step worth
 * 60 degrees.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class ModularSeamTemplate : SeamTemplate
    {
        [Serializable]
        public class ModularSeamObjectTemplate
        {
            public SegmentConnection Type;
            public GameObject Prefab;
        }

        public ModularSeamObjectTemplate[] Placables;

        public SeamObject GetSeamObject(SegmentDirection dir, SegmentConnection type)
        {
            // The first entry with a matching type is used. First throws InvalidOperationException
            // when no entry matches.
            var entry = Placables.First(entry2 => entry2.Type == type);
            var result = CreateSeamObject(entry.Prefab);
            result.Scale = 1f;
            result.Rotation = AngleOf(dir);
            return result;
        }

        public SeamObject GetTerminalObject(CornerDirection dir)
        {
            var entry = Placables.First(entry2 => entry2.Type == SegmentConnection.Terminal);
            var result = CreateSeamObject(entry.Prefab);
            result.Scale = 1f;
            result.Rotation = AngleOf(dir);
            return result;
        }

        public float AngleOf(SegmentDirection dir)
        {
            // For example, direction value 2 gives -180 + 120 = -60 degrees.
            return -180 + (int) dir*60;
        }

        public float AngleOf(CornerDirection dir)
        {
            // Corners start 30 degrees before the segment angles, so value 0 gives -210 and value
            // 1 gives -150.
            return -210 + (int) (dir)*60;
        }
    }
}
