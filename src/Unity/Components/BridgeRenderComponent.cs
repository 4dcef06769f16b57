/*
 * Renders bridge meshes on street hexes. Lookup tables map a 6-bit neighbour mask to one of 13
 * mesh variants and a rotation. The tables are rebuilt, and the meshes regenerated, when the
 * street layer reports a change and triggers ForceRebuild.
 */
using System;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Bridge")]
    public class BridgeRenderComponent : RenderComponent
    {
        public int BaseRotation = 180;
        public float HeightThreshold = -0.1f;

        int[] _indexTable;
        int[] _rotationTable;

        TerrainRenderComponent _terrain;

        public override bool InitializeComponent()
        {
            _terrain = GameApp.Components.Find<TerrainRenderComponent>();

            if (!_terrain || !base.InitializeComponent())
                return false;

            InitLookupTables();

            Game.Map.Streets.OnAreaChanged += OnStreetsChanged;

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            _terrain = null;

            Game.Map.Streets.OnAreaChanged -= OnStreetsChanged;
        }

        /// <summary>
        /// Each call seeds one base mask with its variant index; FillTable then writes all six
        /// rotations of that mask. Masks reached by no pattern keep the array default: variant 0,
        /// rotation 0.
        /// </summary>
        void InitLookupTables()
        {
            _indexTable = new int[64];
            _rotationTable = new int[64];

            FillTable(1, 0, BaseRotation);
            FillTable(9, 1, BaseRotation);
            FillTable(3, 2, BaseRotation);
            FillTable(5, 3, BaseRotation);
            FillTable(7, 4, BaseRotation);
            FillTable(11, 5, BaseRotation);
            FillTable(13, 6, BaseRotation);
            FillTable(15, 7, BaseRotation);
            FillTable(21, 8, BaseRotation);
            FillTable(27, 9, BaseRotation);
            FillTable(29, 10, BaseRotation);
            FillTable(31, 11, BaseRotation);
            FillTable(63, 12, BaseRotation);
        }

        /// <summary>
        /// Each step rotates the 6-bit mask right by one, with bit 0 wrapping to bit 5, and
        /// subtracts 60 degrees. For mask 1 at rotation 180, the masks 1, 32, 16, 8, 4, 2 get 180,
        /// 120, 60, 0, -60, -120, since C# % keeps the sign. Mask 63 maps to itself, so its last
        /// write (-120) remains.
        /// </summary>
        void FillTable(int flags, int index, int rotation)
        {
            for (int i = 0; i < 6; i++)
            {
                _indexTable[flags] = index;
                _rotationTable[flags] = (rotation - i * 60) % 360;

                flags = ((flags & 62) >> 1) | ((flags & 1) << 5);
            }
        }

        void OnStreetsChanged(object sender, Core.AreaChangeEventArgs e)
        {
            ForceRebuild = true;
        }

        /// <summary>
        /// Re-reading BaseRotation here picks up any change made since initialization.
        /// </summary>
        protected override void Rebuild()
        {
            InitLookupTables();
            CreateMeshes(2500);
        }

        /// <summary>
        /// Uses the height of the first VisualBridge whose StreetID matches the field's street id.
        /// When none matches it returns false and leaves height untouched.
        /// </summary>
        public bool ModifyGroundHeight(Core.Hex field, ref float height)
        {
            int id = this.Game.Map.Streets[field];

            foreach (var tmpl in Unity.ScriptableObjects.ResourceCache.Get<Unity.ScriptableObjects.VisualBridge>("Bridges"))
            {
                if (tmpl.StreetID == id)
                {
                    height = tmpl.Height;
                    return true;
                }
            }
            return false;
        }     

        /// <summary>
        /// Builds one positioned render job per bridge field, grouped by render region.
        /// </summary>
        void CreateMeshes(int baseRenderQueue)
        {
            _renderJobs.Clear();

            Core.Layers.StreetLayer streets = this.Game.Map.Streets;

            foreach (var tmpl in Unity.ScriptableObjects.ResourceCache.Get<Unity.ScriptableObjects.VisualBridge>("Bridges"))
            {
                Predicate<int> findIDs = delegate(int id) { return id == tmpl.StreetID; };
                                
                foreach (var field in streets.Select(findIDs))
                {
                    // With all bits set, a field at or below HeightThreshold is shaped only by its
                    // street flags. Higher fields are also masked by the terrain height flags, and
                    // a result of 0 produces no mesh.
                    int flags = 255;

                    if (_terrain.GetFieldHeight(field) > HeightThreshold)
                        flags = _terrain.GetHeightFlags(field, HeightThreshold);

                    if (flags > 0)
                        flags &= streets.GetFlags(field);

                    if (flags > 0)
                    {
                        int region = _renderJobs.GetRegionID(field.X, field.Y);
                        Vector3 pos = Terrain.HexGrid.HexToWorldPos(field, 1.0f);

                        Mesh mesh = tmpl.GetMesh(_indexTable[flags]);
                        Material mat = tmpl.GetMaterial(_indexTable[flags]);
                        float rot = _rotationTable[flags];

                        _renderJobs[region].Add(new Rendering.PositionedRenderJob(mesh, mat, pos, rot, 1f));
                    }
                }
            }
        }
    }
}
