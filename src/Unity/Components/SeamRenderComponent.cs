/*
 * Builds render jobs that place decoration meshes along borders between ground types on the map.
 * Each SeamTemplate from the resource cache names inner and outer ground type lists, and for every
 * edge segment that the ground grid reports between them, scatter templates add randomised objects
 * while modular templates add a fitted piece plus end caps. Jobs go into the region matching the
 * edge's hex and are rebuilt whenever ForceRebuild is set, either by a ground area change or on
 * every update while AlwaysRebuild is true. A shadow setting drives
 * PositionedRenderJob.CastShadows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;

using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.MathUtils;

using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Terrain;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Seams")]
    class SeamRenderComponent : RenderComponent
    {
        /// <summary>
        /// Defaults to true, so jobs are rebuilt on every update unless this is turned off.
        /// </summary>
        public bool AlwaysRebuild = true;

        public enum SeamShadows
        {
            Enabled,
            Disabled,
        }

        public static void InitSettings(SettingsManager settings)
        {
            settings.InitBool("SeamObjects Shadows", "Graphics", true);
        }

        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
            {
                return false;
            }
            //settings
            GameApp.Settings.InitBool("SeamObjects Shadows", "Graphics", true).Changed += SeamRenderComponent_Changed;
            PositionedRenderJob.CastShadows = GameApp.Settings.GetBool("SeamObjects Shadows").Value;
            //event handler
            this.Game.Map.Grounds.OnAreaChanged += OnMapChanged;
            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            this.Game.Map.Grounds.OnAreaChanged -= OnMapChanged;
        }

        void SeamRenderComponent_Changed(object sender, ValueChangedEventArgs<bool> e)
        {
            PositionedRenderJob.CastShadows = e.NewValue;
            Debug.Log("SeamRender Component is very glad to learn, that shadows settings changed from " + e.OldValue + " to " + e.NewValue);
        }

        protected virtual void OnMapChanged(object sender, AreaChangeEventArgs e)
        {
            ForceRebuild = true;
        }

        public override void UpdateComponent(float dt)
        {
            if (AlwaysRebuild)
            {
                // Set before calling the base update so the flag is already in place when that
                // update runs.
                ForceRebuild = true;
            }
            base.UpdateComponent(dt);
        }

        protected override void Rebuild()
        {
            CreateJobs(2501);
        }

        /// <summary>
        /// Splits a comma-separated list and keeps only entries that parse as integers; "1, 2,x"
        /// gives [1, 2], and an empty string gives an empty array.
        /// </summary>
        int[] ParseTypes(string typelist)
        {
            var types = new List<int>();

            var val = 0;
            foreach (var t in typelist.Split(','))
            {
                if (int.TryParse(t, out val))
                {
                    types.Add(val);
                }
            }

            return types.ToArray();
        }

        void CreateJobs(int renderQueue)
        {
            // Old jobs are cleared first so that a rebuild does not stack duplicates.
            _renderJobs.ClearData();
            foreach (var tmpl in ResourceCache.Get<SeamTemplate>("Seams"))
            {
                var innerTypes = ParseTypes(tmpl.InnerGroundTypes);
                var outerTypes = ParseTypes(tmpl.OuterGroundTypes);
                // Modular templates use anyTypes to tell whether a border continues past either
                // end of an edge.
                var anyTypes = innerTypes.Concat(outerTypes).ToArray();
                if (tmpl is ScatterSeamTemplate)
                {
                    var stmpl = tmpl as ScatterSeamTemplate;
                    foreach (var edge in this.Game.Map.Grounds.GetEdgeSegments(innerTypes, outerTypes))
                    {
                        if (stmpl.SupportsEdge(GetEdgeStyle(edge, outerTypes)))
                        {
                            CreateScatterObjects(edge, stmpl);
                        }
                    }
                }
                else if (tmpl is ModularSeamTemplate)
                {
                    foreach (var edge in this.Game.Map.Grounds.GetEdgeSegments(innerTypes, outerTypes))
                    {
                        CreateModularObjects(edge, tmpl as ModularSeamTemplate, outerTypes, anyTypes);
                    }
                }
            }
        }

        bool IsSegmentOfType(HexSegment edge, int[] types)
        {
            int data = this.Game.Map.Grounds.GetData(edge);

            return types.Contains(data);
        }

        /// <summary>
        /// Classifies an edge by whether the faces across from its two neighbouring segments on the
        /// same hex have an outer type: neither gives Concave, both give Convex, only the clockwise
        /// side gives Vexcave, and only the counterclockwise side gives Cavex.
        /// </summary>
        SegmentConnection GetEdgeStyle(HexSegment edge, int[] outerTypes)
        {
            int data = this.Game.Map.Grounds.GetData(edge);
            var ccwType = IsSegmentOfType(edge.NextCCW.Counterpart, outerTypes);
            var cwType = IsSegmentOfType(edge.NextCW.Counterpart, outerTypes);

            if (!ccwType && !cwType)
            {
                return SegmentConnection.Concave;
            }
            else if (ccwType && cwType)
            {
                return SegmentConnection.Convex;
            }
            else if (!ccwType && cwType)
            {
                return SegmentConnection.Vexcave;
            }
            else
            {
                return SegmentConnection.Cavex;
            }
        }

        void CreateModularObjects(HexSegment edge, ModularSeamTemplate tmpl, int[] outerTypes, int[] anyTypes)
        {
            int regionID = this._renderJobs.GetRegionID(edge.X, edge.Y);
            var basePos = HexGrid.HexToWorldPos(edge, 1f);
            var sobj = tmpl.GetSeamObject(edge.Dir, GetEdgeStyle(edge, outerTypes));

            var offset = edge.Vector();
            _renderJobs[regionID].Add(new SeamRenderJob(sobj, basePos + offset));

            // When the segment clockwise of this one does not face any seam ground type, the
            // border ends here, and a terminal piece is placed at the clockwise corner.
            if (!IsSegmentOfType(edge.NextCW.Counterpart, anyTypes))
            {
                sobj = tmpl.GetTerminalObject(edge.CornerCCW.Dir);
                offset = edge.CornerCW.Vector();
                _renderJobs[regionID].Add(new SeamRenderJob(sobj, basePos + offset));
            }
            if (!IsSegmentOfType(edge.NextCCW.Counterpart, anyTypes))
            {
                sobj = tmpl.GetTerminalObject(edge.CornerCW.Dir);
                offset = edge.CornerCCW.Vector();
                _renderJobs[regionID].Add(new SeamRenderJob(sobj, basePos + offset));
            }
        }

        void CreateScatterObjects(HexSegment edge, ScatterSeamTemplate tmpl)
        {
            // Resetting the seed for each edge makes that edge's objects depend only on its
            // position, its direction and RandomSeed, so rebuilds give the same layout.
            _seed = RandomSeed;
            int regionID = this._renderJobs.GetRegionID(edge.X, edge.Y);

            // A Density of 0 adds nothing. With a Density of 4, object i gets the tangent slice
            // starting at i/4 with step 0.25; for example, object 2 passes 0.5 + Rnd * 0.25 to
            // TangentPlacement.
            for (int i = 0, num = tmpl.Density; i < num; i++)
            {
                float tangentStep = 1f / (num);

                var sobj = tmpl.GetSeamObject(Rnd(edge), Rnd(edge));
                var basePos = HexGrid.HexToWorldPos(edge, 1f);
                var offset = CalcOffset(edge, tmpl, (float)i / num, tangentStep);
                offset.y += tmpl.VerticalOffset;
                _renderJobs[regionID].Add(new SeamRenderJob(sobj, basePos + offset));
            }
        }

        float Rnd(HexSegment edge)
        {
            // _seed++ gives every call for the same edge a different input, so the four draws per
            // object differ.
            int[] seed = { edge.X, edge.Y, (int)edge.Dir + _seed++ };
            return Scrambler.Scramble(seed);
        }

        Vector3 CalcOffset(HexSegment edge, ScatterSeamTemplate template, float minTangentRange, float tangentStep)
        {
            Vector3 normal = edge.Vector();
            Vector3 offset = normal * GameComponent.HexEdge * template.EdgeDistance(Rnd(edge));

            //the tangent along the edge
            float tmp = normal.x;
            // Mapping (x, z) to (z, -x) turns the normal a quarter turn in the ground plane,
            // giving the direction along the edge; for example, (1, 0, 0) becomes (0, 0, -1).
            normal.x = normal.z;
            normal.z = -tmp;

            offset += normal * GameComponent.HexEdge * template.TangentPlacement(minTangentRange + Rnd(edge) * tangentStep);
            return offset;
        }

        int _seed;

        public int RandomSeed = 123;


        /// <summary>
        /// simple render job placing a seam object at a position.
        /// </summary>
        public class SeamRenderJob : PositionedRenderJob
        {
            public SeamRenderJob(SeamTemplate.SeamObject obj, Vector3 position)
                : base(obj.Mesh, obj.Material, position, obj.Rotation, obj.Scale)
            {
            }
        }
    }
}
