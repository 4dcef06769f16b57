/*
 * Builds and draws the hex terrain from one VisualGround per ground type, keyed by MapID and
 * loaded from the "Terrain" resources. A rebuild runs in a fixed order: set water and ground
 * shader parameters, compute corner heights and normals into a MapTopography, fill each region
 * with hex, transition and foliage meshes per ground type, then retint map objects. Map loads and
 * ground area changes only set ForceRebuild, so the work happens on the next component update. The
 * same ground lookup answers height, normal and scene-position queries. A per-frame Update blends
 * the grid overlay color across water, ground and map-object materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Terrain;
using Pixelpracht.Geometry2D;
using UnityEngine;
using Region = GalsaNia.BW.Game.Unity.Rendering.Region<GalsaNia.BW.Game.Unity.Rendering.RenderJob>;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Terrain")]
    public class TerrainRenderComponent : RenderComponent
    {
        /// <summary>
        /// sqrt(3)/3, about 0.577, the vertical scale of the grid texture, used alongside 1/3
        /// horizontally.
        /// </summary>
        private static float HEX_HEIGHT = Mathf.Sqrt(3.0f) * (1 / 3.0f);
        private static Color HEX_GRID_COLOR = new Color(110.0f/255.0f, 115.0f/255.0f, 120.0f/255.0f);
        /// <summary>
        /// Seconds the grid color and offset take to blend to their targets.
        /// </summary>
        private static float GRID_ANIMATION_DURATION = 0.15f;

        public float TextureWorldUnits = 12.0f;

        public float Overlap;

        public Vector3 FocusPosition;

        public Transform waterLayer;

        public float WaterHeightOffset;

        public System.EventHandler<EventArgs> OnVisibilityChanged { get; set; }

        private HexFieldMap GroundMap
        {
            get { return Game.Map.Grounds; }
        }

        /// <summary>
        /// Keyed by MapID. Height lookups for a type with no entry throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, VisualGround> _visualGrounds = new Dictionary<int, VisualGround>();

        public List<float> terrainHeights = new List<float>();

        /// <summary>
        /// Weight of a hex's own height at its center, against the mean of its corner peaks;
        /// clamped to 0..1 in UpdateHexGrid.
        /// </summary>
        public float terrainHeightMidFactor = 1.0f;

        /// <summary>
        /// Fraction of the rise added as bonus height at a corner where both flanking neighbours
        /// are higher than the hex itself.
        /// </summary>
        public float NarrowCornerElevation = 0.2f;

        /// <summary>
        /// Grid on/off state, flipped by ShowGrid(true) and read when tinting object materials.
        /// </summary>
        private bool _showGrid;

        private Color _gridColor = new Color();
        private Color _gridStartColor = new Color();
        private Color _gridTargetColor = new Color();

        private float _gridOffset;
        private float _gridStartOffset;
        private float _gridTargetOffset;
        private float _gridStartTime;
        /// <summary>
        /// True while Update is blending the grid from its start values to its targets.
        /// </summary>
        private bool _gridAnimated;

        private MapTopography _topography;

        #region Unity methods

        /// <summary>
        /// Adds subscriptions to ground area and visibility changes on top of the base map-load
        /// subscription. Then gives the shared water material a black grid with the same texture
        /// offset and scale that ground materials get.
        /// </summary>
        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
                return false;

            Game.Map.Grounds.OnAreaChanged += OnMapChanged;
            Game.Map.Visibility.CurrentVisiblityChanged += OnCurrentVisiblityChanged;

            LoadVisualGrounds();

            waterLayer.renderer.sharedMaterial.SetColor("_GridColor", Color.black);
            waterLayer.renderer.sharedMaterial.SetTextureOffset("_GridTex", new Vector2(-0.005f, -0.035f));
            waterLayer.renderer.sharedMaterial.SetTextureScale("_GridTex", new Vector2(1 / 3.0f, HEX_HEIGHT));

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            Game.Map.Grounds.OnAreaChanged -= OnMapChanged;
            Game.Map.Visibility.CurrentVisiblityChanged -= OnCurrentVisiblityChanged;
        }

        private void OnCurrentVisiblityChanged(object sender, EventArgs e)
        {
            // Visibility changes only retint objects from the ground under them; no meshes are
            // rebuilt.
            SyncObjectMaterials();
        }

        /// <summary>
        /// Unity's per-frame callback, separate from UpdateComponent; it acts only while a grid
        /// animation is running.
        /// </summary>
        void Update()
        {
            if (_gridAnimated)
            {
                float t = Time.time;
                if (t <= _gridStartTime + GRID_ANIMATION_DURATION)
                {
                    // Blend factor from 0 to 1 over the duration. For example, 0.075 s after the
                    // start a = 0.5, so each color channel lands halfway between start and target.
                    float a = (t-_gridStartTime)/GRID_ANIMATION_DURATION;
                    a = a < 0 ? 0.0f : a;
                    _gridOffset = (1-a)*_gridStartOffset + a*_gridTargetOffset;
                    _gridColor.r = (1 - a) * _gridStartColor.r + a * _gridTargetColor.r;
                    _gridColor.g = (1 - a) * _gridStartColor.g + a * _gridTargetColor.g;
                    _gridColor.b = (1 - a) * _gridStartColor.b + a * _gridTargetColor.b;
                }
                else
                {
                    // Once the duration has passed, the exact targets are applied and the
                    // animation stops. Alpha is only taken over here, never blended.
                    _gridOffset = _gridTargetOffset;
                    _gridColor = _gridTargetColor;
                    _gridAnimated = false;
                }

                SetGridProperties(_gridOffset, _gridColor);
            }

        }

        protected override void PrepareJobRegistry(int regionSize)
        {
            // Sizes the region grid from the ground map and the RegionSize field. For example, a
            // 40 by 30 map with RegionSize 16 gives 3 by 2 regions.
            int width = Mathf.CeilToInt((float)GroundMap.Width / (float)RegionSize);
            int height = Mathf.CeilToInt((float)GroundMap.Height / (float)RegionSize);
            if (_renderJobs == null || _renderJobs.Width != width || _renderJobs.Height != height ||  _renderJobs.RegionSize != RegionSize)
                _renderJobs = new SpatialRegistry<RenderJob>(width, height, RegionSize);
            else
                _renderJobs.Clear();
        }

        #endregion

        protected virtual void OnMapChanged(object sender, AreaChangeEventArgs e)
        {
            // Any ground change requests a full rebuild on the next update.
            ForceRebuild = true;
        }

        private void LoadVisualGrounds()
        {
            _visualGrounds.Clear();

            // A later asset whose MapID was already seen replaces the earlier one.
            var assets = ResourceCache.Get<VisualGround>("Terrain");
            foreach (VisualGround visual in assets)
                _visualGrounds[visual.MapID] = visual;
        }

        #region Rendering

        protected override void Rebuild()
        {
            // Nothing is built for a map with no width or height.
            if (GroundMap.Width == 0 || GroundMap.Height == 0)
                return;

            // A fresh topography sized to the map. UpdateHexGrid must fill it before
            // RebuildMeshes, because the hex mesh source reads it.
            _topography = new MapTopography(GroundMap.Width, GroundMap.Height);

            SyncWaterMaterials();
            UpdateHexGrid();
            RebuildMeshes(100, RegionFlags.Any);
            SyncObjectMaterials();
        }

        private void SyncObjectMaterials()
        {
            // Every renderer under the map object manager is retinted from the ground it stands
            // on.
            MapObjectManagerComponent manager = GameApp.Components.Find<MapObjectManagerComponent>();
            Renderer[] renderers = manager.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                UpdateObjectMaterial(renderer.gameObject);
            }
            
        }
            
        /// <summary>
        /// Clears the selected regions. For each ground type it fills every selected region with
        /// that type's hex meshes, its border transitions and, for foliage grounds, scattered
        /// quads. Finally it resets those regions' flags.
        /// </summary>
        private void RebuildMeshes(int baseRenderQueue, RegionFlags flags)
        {
            int renderQueue = baseRenderQueue;
            int layerTerrain = LayerMask.NameToLayer("Terrain");
            int layerTransition = LayerMask.NameToLayer("Transition");

            HexMeshSource hexSrc = new HexMeshSource(_topography);
            TransitionMeshSource transitionSrc = new TransitionMeshSource();
            ScatterMeshSource foliageSrc = new ScatterMeshSource();

            foreach (int i in _renderJobs.GetRegionIDs((int)flags))
            {
                _renderJobs[i].Clear();
            }

            foreach (VisualGround visual in _visualGrounds.Values)
            {
                visual.Material.SetColor("_GridColor", Color.black);
                visual.Material.SetTextureOffset("_GridTex", new Vector2(-0.005f, -0.035f));
                visual.Material.SetTextureScale("_GridTex", new Vector2(1 / 3.0f, HEX_HEIGHT));
                // Each ground type gets its own consecutive render queue starting at
                // baseRenderQueue, for example 100, 101, 102 in the order the dictionary yields
                // them.
                visual.Material.renderQueue = renderQueue++;

                // Transitions are built for grounds at height zero or above, or when the ground
                // forces them.
                bool buildTransitions = visual.FieldHeight >= 0 || visual.ForceTransitions;
                hexSrc.Clear();

                foreach (int i in _renderJobs.GetRegionIDs((int)flags))
                {
                    Region region = _renderJobs[i];

                    // places hexagons and transitions
                    hexSrc.Clear();
                    
                    foreach (HexField t in GroundMap.GetFieldsOfType(visual.MapID, region.Rect))
                        hexSrc.PushHex(t, HexEdge, TextureWorldUnits);

                    foreach (Mesh m in hexSrc)
                        region.Add(new RenderJob(m, visual.Material,layerTerrain));

                    if (buildTransitions)
                    {
                        transitionSrc.Clear();

                        foreach (HexField t in GroundMap.GetFieldsOfType(visual.MapID, region.Rect))
                            PushTransitions(transitionSrc, visual, t);

                        foreach (Mesh m in transitionSrc)
                            region.Add(new RenderJob(m, visual.Material,layerTransition));
                    }

                    // build scattered foliage
                    if (visual is FoliageVisualGround)
                    {
                        foliageSrc.Clear();

                        FoliageVisualGround foliageGround = visual as FoliageVisualGround;
                        foliageGround.FoliageMaterial.renderQueue = 450;
                        // Foliage quad size range and quad count come from the foliage ground's
                        // settings.
                        foliageSrc.MinSize = foliageGround.FoliageMinSize;
                        foliageSrc.MaxSize = foliageGround.FoliageMaxSize;
                        foliageSrc.NumQuads = foliageGround.FoliageDensity;

                        foreach (HexField t in GroundMap.GetFieldsOfType(visual.MapID, region.Rect))
                            foliageSrc.PushHex(t, HexEdge, Overlap);

                        foreach (Mesh m in foliageSrc)
                            region.Add(new RenderJob(m, foliageGround.FoliageMaterial,layerTerrain));
                    }
                }
            }

            foreach (int i in _renderJobs.GetRegionIDs((int)flags))
            {
                // Resetting each processed region to Any clears its Dirty bit.
                _renderJobs.SetFlags(i, (int)RegionFlags.Any);
            }
        }

        private void SyncWaterMaterials()
        {
            terrainHeights.Clear();

            foreach (VisualGround visual in _visualGrounds.Values)
            {
                Material mat = visual.Material;
                // Water level is the water layer's world y plus WaterHeightOffset. For example, a
                // layer at y = -0.5 with offset 0.1 gives -0.4.
                float waterLevel = GetWaterLevel() + WaterHeightOffset;

                bool isSeaGround = IsSeaGround(mat);
                bool isSlice     = IsBeach(mat);

                if(isSeaGround) {
                    mat.SetFloat("_SeaLevel", waterLevel);
                }

                // Sea-ground and beach shaders also receive the ground's own field height.
                if(isSeaGround || isSlice) {
                    mat.SetFloat("_GroundLevel", visual.FieldHeight);
                }

                visual.Material.SetTextureOffset("_GridTex", new Vector2(-0.005f, -0.035f));
                visual.Material.SetTextureScale("_GridTex", new Vector2(1 / 3.0f, HEX_HEIGHT));
            }
        }

        public Vector3 GetNormalOfField(Hex field)
        {
            // _topography exists only after a rebuild has run.
            HexCorner corner = new HexCorner(field, CornerDirection.Center);
            return _topography.SampleNormal(corner);
        }

        public float GetWaterLevel()
        {
            return waterLayer.position.y;
        }

        private bool IsBeach(Material mat)
        {
            return mat.shader.name == "BW/Terrain/Beach" || mat.shader.name == "BW/Terrain/BeachSimple";
        }

        private bool IsSeaGround(Material mat)
        {
            return mat.shader.name == "BW/Terrain/SeaGround" || mat.shader.name == "BW/Terrain/SeaGroundSimple";
        }

        private bool IsSimple(Material mat)
        {
            // Any shader name containing "Simple" counts, including the simple sea-ground and
            // beach variants.
            return mat.shader.name.Contains("Simple");
        }

        public Vector3 GetScenePositionOfField(Hex field)
        {
            // MultiplyVector applies this object's rotation and scale but not its position. The
            // height is then replaced by the ground type's FieldHeight.
            Vector3 pos = gameObject.transform.localToWorldMatrix.MultiplyVector(HexGrid.HexToWorldPos(field.X, field.Y, HexEdge));

            int fieldType = GroundMap[field];
            pos.y = GetGroundHeight(fieldType);

            return pos;
        }

        public VisualGround GetVisualGround(int groundId)
        {
            if (!_visualGrounds.ContainsKey(groundId))
            {
                // An id with no loaded VisualGround throws instead of returning null.
                throw new KeyNotFoundException("key " + groundId + " not found in _visualGrounds");
            }
            return _visualGrounds[groundId];
        }

        private float GetGroundHeight(int fieldType)
        {
            if (!_visualGrounds.ContainsKey(fieldType))
            {
                throw new KeyNotFoundException("key " + fieldType + " not found in _visualGrounds");
            }
            return _visualGrounds[fieldType].FieldHeight;
        }

        #endregion

        /// <summary>
        /// ShowGrid(true) flips the grid state. ShowGrid(false) keeps the state but restarts a
        /// blend from the current color toward that state's color, black when the grid is off.
        /// </summary>
        public void ShowGrid(bool show)
        {
            if (show)
                _showGrid = !_showGrid;

            _gridStartColor = _gridColor;
            _gridTargetColor = _showGrid ? HEX_GRID_COLOR : Color.black;
            _gridStartOffset = _gridOffset;
            _gridTargetOffset = _showGrid ? 0.0f : 0.0f;
           
            _gridAnimated = true;
            // Update picks the animation up from the next frame on.
            _gridStartTime = Time.time;
        }

        /// <summary>
        /// Writes shared materials, so every user of the water, ground and object materials changes
        /// at once.
        /// </summary>
        private void SetGridProperties(float offset, Color color) 
        {
            waterLayer.renderer.sharedMaterial.SetFloat("_GridOffset", offset);
            waterLayer.renderer.sharedMaterial.SetColor("_GridColor", color);

            foreach (var visual in _visualGrounds.Values)
            {
                visual.Material.SetFloat("_GridOffset", offset);
                visual.Material.SetColor("_GridColor", color);
            }

            MapObjectManagerComponent manager = GameApp.Components.Find<MapObjectManagerComponent>();
            Renderer[] renderers = manager.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.sharedMaterial.SetFloat("_GridOffset", offset);
                renderer.sharedMaterial.SetColor("_GridColor", color);
            }

        }

        public void UpdateObjectMaterial(GameObject obj)
        {
            Renderer renderer = obj.GetComponentInChildren<Renderer>();
            ParticleSystem particle = obj.GetComponentInChildren<ParticleSystem>();
            if (particle != null)
                return; // particles don't work with this shader

            // Renderer.material gives this renderer its own material instance, so these settings
            // don't reach other objects that share the asset.
            Material mat = renderer.material;
            mat.renderQueue = 2501;
            mat.SetColor("_GridColor", _showGrid ? HEX_GRID_COLOR : Color.black);

            if (mat.shader.name == "BW/Terrain/Object")
            {
                mat.SetFloat("_TexWorldUnits", TextureWorldUnits);
                Vector3 pos = obj.transform.position;
                // The object's ground is found from the hex under its world position.
                Hex hex = HexGrid.WorldToHex(pos, HexEdge);

                if (GroundMap != null)
                {
                    int hexType = GroundMap[hex.X, hex.Y];

                    // Ground type 0 or below has no ground material to copy.
                    if (hexType > 0)
                    {
                        Material groundMat = _visualGrounds[hexType].Material;

                        // Sea-ground and beach materials supply their ground texture as _GroundMap
                        // instead of _MainTex.
                        if (IsSeaGround(groundMat) || IsBeach(groundMat))
                            mat.SetTexture("_GroundMainTex", groundMat.GetTexture("_GroundMap"));
                        else
                            mat.SetTexture("_GroundMainTex", groundMat.GetTexture("_MainTex"));

                        mat.SetColor("_GroundColor", groundMat.GetColor("_Color"));

                        // Bump, specular and shininess are copied only from non-simple ground
                        // shaders; simple grounds pass just texture and color.
                        if(!IsSimple(groundMat)) {
                            mat.SetTexture("_GroundBumpMap", groundMat.GetTexture("_BumpMap"));
                            mat.SetTexture("_GroundSpecMap", groundMat.GetTexture("_SpecMap"));
                            mat.SetColor("_GroundSpecularColor", groundMat.GetColor("_SpecularColor"));
                            mat.SetFloat("_GroundShininess", groundMat.GetFloat("_Shininess"));
                        }
                    }
                }
            }
        }

        private void PushTransitions(TransitionMeshSource meshSrc, VisualGround ground, HexField field)
        {
            bool edge;
            HexField other;

            for (int n = 0; n < 6; n++)
            {
                SegmentDirection curDir = (SegmentDirection)n;

                // if the neighbour field is either of a different type or outside the map
                edge = GroundMap.GetNeighbour(field, curDir, out other);

                // Only the ground with the higher MapID draws a shared border, so each seam
                // between two types gets one transition, and every map edge gets one.
                if (!edge || other.Type < ground.MapID)
                {
                    meshSrc.Height = ground.FieldHeight;

                    // Whether the sides before and after this one also border another type;
                    // off-map neighbours count as false.
                    bool prevHasOtherMapId = GroundMap.GetNeighbour(field, HexField.NextCCW(curDir), out other) && (other.Type != ground.MapID);
                    bool succHasOtherMapId = GroundMap.GetNeighbour(field, HexField.NextCW(curDir), out other) && (other.Type != ground.MapID);

                    meshSrc.PushTransition(field, curDir, HexEdge, Overlap, TextureWorldUnits, prevHasOtherMapId, succHasOtherMapId);
                }
            }
        }

        public float GetFieldHeight(Hex field)
        {
            int fieldType = GroundMap.GetData(field);
            return GetGroundHeight(fieldType);
        }

        /// <summary>
        /// Bit n is set when the neighbour in direction n exists and its ground is lower than
        /// threshold. For example, lower neighbours in directions 0 and 3 give 0b1001 = 9. Off-map
        /// sides never set a bit.
        /// </summary>
        public int GetHeightFlags(Hex field, float threshold)
        {
            int heightFlags = 0;

            for (int n = 0; n < 6; n++)
            {
                SegmentDirection curDir = (SegmentDirection)n;
                HexField other;
                if(GroundMap.GetNeighbour(field, curDir, out other))
                {
                    VisualGround otherHelper = _visualGrounds[other.Type];
                    if(otherHelper.FieldHeight < threshold)
                        heightFlags |= 1 << n;
                }
            }


            return heightFlags;
        }

        #region Initializations

        /// <summary>
        /// For every hex, sets each of its six corners to the highest ground among the hex and the
        /// two neighbours flanking that corner, plus a bonus stored for that hex alone. It sets the
        /// center to a blend of the hex's own height and its mean corner peak. Normals are computed
        /// only once all heights are set.
        /// </summary>
        private void UpdateHexGrid()
        {
            _topography.Clear();
            
            float midBias = Mathf.Clamp(terrainHeightMidFactor, 0, 1);
            foreach (VisualGround ground in _visualGrounds.Values)
            {
                foreach (HexField field in GroundMap.GetFieldsOfType(ground.MapID))
                {
                    float neighbourHeightSum = 0.0f;
                    float pivotHeight = ground.FieldHeight;

                    for (int n = 0; n < 6; n++)
                    {
                        CornerDirection curDir = (CornerDirection)n;
                        HexField leftNeighbour,rightNeighbour;

                        GroundMap.GetNeighbour(field, HexCorner.SegDirCCW(curDir), out leftNeighbour);
                        GroundMap.GetNeighbour(field, HexCorner.SegDirCW(curDir), out rightNeighbour);
                        float h1 = GetGroundHeight(leftNeighbour.Type);
                        float h2 = GetGroundHeight(rightNeighbour.Type);

                        float peak = Math.Max(pivotHeight, Math.Max(h1, h2));
                        float bonus = 0.0f;

                        // Example: own height 0 with neighbours at 1 and 2 gives peak 2 and, with
                        // NarrowCornerElevation 0.2, a bonus of 0.4. A single higher neighbour
                        // gives no bonus.
                        if (h2 > pivotHeight && h1 > pivotHeight)
                        {
                            bonus = (peak - pivotHeight) * NarrowCornerElevation;
                        }

                        _topography.SetHeight(new HexCorner(field, curDir), peak,bonus);

                        neighbourHeightSum += peak;
                    }

                    // Example: midBias 0.5, own height 1 and corner peaks averaging 2 give a
                    // center of 1.5. A midBias of 1 pins the center to the hex's own height.
                    float avgWeight = midBias*pivotHeight + (1 - midBias)*(neighbourHeightSum / 6);

                    _topography.SetHeight(new HexCorner(field, CornerDirection.Center), avgWeight, 0);
                }
            }

            _topography.CalculateNormals();
        }

        #endregion
    }
}
