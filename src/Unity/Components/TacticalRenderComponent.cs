/*
 * Draws a simplified tactical overlay of the hex map. Each hex becomes a TacticalTile holding an
 * atlas index for its ground, an optional icon index, a tint and an optional street piece.
 * InitializeComponent builds one texture atlas and subscribes map, visibility and trigger events,
 * and each of these handlers only sets ForceRebuild. UpdateComponent rebuilds tiles and meshes
 * when that flag is set and the alpha is above 0.05, then draws the cached render jobs. Rebuild
 * fills the tiles in layers: default, ground, streets, units, then map objects, so later layers
 * overwrite earlier ones. SetAlpha pushes _Transparency to every job's material.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Unity.Extensions;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Terrain;
using GalsaNia.BW.Game.Core.Units;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Tactical")]
    public class TacticalRenderComponent : GameComponent
    {
        /// <summary>
        /// Passed to PushHex for each street hex.
        /// </summary>
        public float UvEdge = 0.101f;
        /// <summary>
        /// An icon's quad is scaled by its atlas width divided by this; a 60-wide icon gets 60 / 30
        /// = 2 times the base size.
        /// </summary>
        public float IconBaseSize = 30f;

        public Color FogColor = Color.grey;
        /// <summary>
        /// This starts at 0, so nothing is rebuilt or drawn until SetAlpha raises it above 0.05.
        /// </summary>
        private float _alpha;
        private readonly List<RenderJob> _tacticalGroundRenderJobs = new List<RenderJob>();
        private readonly List<RenderJob> _tacticalIconRenderJobs = new List<RenderJob>();
        private readonly StreetTileset _streetTileset = new StreetTileset();
        private HexMap<TacticalTile> _tacticalTiles = new HexMap<TacticalTile>();
        /// <summary>
        /// Keyed by unit visual name and map-object name; both are filled while the atlas is built.
        /// </summary>
        private Dictionary<string, VisualUnit> _visualUnitLookup = new Dictionary<string, VisualUnit>();
        private Dictionary<string, MapObjectTemplate> _mapObjectLookup = new Dictionary<string, MapObjectTemplate>();
        private TacticalMeshSource _groundMeshSrc = new TacticalMeshSource();
        private TacticalMeshSource _iconMeshSrc = new TacticalMeshSource();
        private HighlightHexMeshSource _streetMeshSrc = new HighlightHexMeshSource();
        private TextureAtlas _atlas;
        private UnitManagerComponent _unitMgrComponent;
        public bool ForceRebuild;
        public Texture2D UndiscoveredTile;
        public Material IconMaterial;
        public Material StreetMaterial;

        public override bool InitializeComponent()
        {
            _unitMgrComponent = GameApp.Components.Find<UnitManagerComponent>();

            if (_unitMgrComponent == null)
                return false;

            Game.Map.OnMapLoaded += Map_OnMapLoaded;
            Game.Map.Visibility.CurrentVisiblityChanged += OnVisiblityChanged;
            Game.Map.Grounds.OnAreaChanged += OnMapChanged;
            Game.Map.Trigger.Global.UnitEntered += OnUnitChangedPosition;
            Game.Map.Trigger.Global.UnitLeft += OnUnitChangedPosition;
            CreateTacticalTextureAtlas();
            return true;
        }


        /// <summary>
        /// These remove the same five handlers that InitializeComponent added.
        /// </summary>
        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            Game.Map.OnMapLoaded -= Map_OnMapLoaded;
            Game.Map.Visibility.CurrentVisiblityChanged -= OnVisiblityChanged;
            Game.Map.Grounds.OnAreaChanged -= OnMapChanged;
            Game.Map.Trigger.Global.UnitEntered -= OnUnitChangedPosition;
            Game.Map.Trigger.Global.UnitLeft -= OnUnitChangedPosition;
            _atlas = null;
        }

        void CreateTacticalTextureAtlas()
        {
            _atlas = new TextureAtlas();

            // The undiscovered texture goes in first; CreateTacticalTiles later finds its index
            // for the default tile.
            _atlas.Add(UndiscoveredTile);
            
            foreach (VisualGround vg in ResourceCache.Get<VisualGround>("Terrain"))
            {
                if (vg.Icon)
                {
                    _atlas.Add(vg.Icon as Texture2D);
                }
            }

            foreach (VisualUnit vu in ResourceCache.Get<VisualUnit>("Units"))
            {
                // A later VisualUnit with the same unitname replaces the earlier one.
                _visualUnitLookup[vu.unitname] = vu;

                if (vu.IconBase)
                {
                    _atlas.Add(vu.IconBase as Texture2D);
                }

                if (vu.Icon)
                {
                    _atlas.Add(vu.Icon as Texture2D);
                }
            }

            foreach (MapObjectTemplate ot in ResourceCache.Get<MapObjectTemplate>("MapObjects"))
            {
                _mapObjectLookup[ot.Name] = ot;

                if (ot.Icon != null)
                {
                    _atlas.Add(ot.Icon as Texture2D);
                }

                if (ot.HoveringIcon != null)
                {
                    _atlas.Add(ot.HoveringIcon as Texture2D);
                }
            }

            // Pack runs once, after every texture has been added; rebuilds afterwards only read
            // indices, regions and sizes from the atlas.
            _atlas.Pack();
        }

        void OnMapChanged(object sender, AreaChangeEventArgs e)
        {
            ForceRebuild = true;
        }

        void OnVisiblityChanged(object sender, System.EventArgs e)
        {
            ForceRebuild = true;
        }

        void Map_OnMapLoaded(object sender, System.EventArgs e)
        {
            ForceRebuild = true;
        }

        void OnUnitChangedPosition(object sender, UnitFieldEventArgs e)
        {
            // A unit entering or leaving a hex only forces a rebuild when that field is visible in
            // the current layer.
            if (Game.Map.Visibility.CurrentLayer.IsVisible(e.Field))
            {
                ForceRebuild = true;
            }
        }

        public override void UpdateComponent(float dt)
        {
            // At 0.05 or below, the overlay neither rebuilds nor draws. ForceRebuild stays set, so
            // the rebuild happens once it shows again.
            if (_alpha <= 0.05f)
                return;

            if (ForceRebuild)
            {
                // The flag is cleared before the rebuild, so an event raised during it sets the
                // flag again for the next frame.
                ForceRebuild = false;
                Rebuild();
            }
            Render();
        }

        protected void Rebuild()
        {
            CreateTacticalTiles();
            CreateTacticalMeshes();
            // This runs last so the materials just created get the current alpha.
            UpdateTransparency();
        }

        /// <summary>
        /// Keeps the hue but fixes saturation at 0.8 and brightness at 1, so every team tint is
        /// equally vivid.
        /// </summary>
        Color GetTileColor(Color baseColor)
        {
            Pixelpracht.Drawing.Color hsvColor = baseColor.toPixelprachtColor();
            hsvColor.Saturation = 0.8f;
            hsvColor.Brighness = 1.0;
            return hsvColor.ToUnityColor();
        }

        void CreateTacticalTiles()
        {
            _tacticalTiles.SetSize(Game.Map.Width, Game.Map.Height);

            TacticalTile defaultTile = new TacticalTile()
            {
                Color = Color.white,
                Ground = _atlas.Find(UndiscoveredTile),
                Icon = -1
            };

            foreach (var hex in _tacticalTiles.Keys)
            {
                // TacticalTile is a class, so each hex needs its own clone; a shared instance
                // would carry one hex's edits to all of them.
                _tacticalTiles[hex] = defaultTile.Clone();
            }

            VisibilityLayer visLayer = Game.Map.Visibility.CurrentLayer;

            // ground instance
            var discoveredTiles = visLayer.Select(p => p.Discovered);
            // Discovered hexes that are not currently visible are tinted with FogColor below.
            var discoveredAndNotVisibleTiles = visLayer.Select(p => p.Discovered && !p.Visible);

            foreach (VisualGround vg in ResourceCache.Get<VisualGround>("Terrain"))
            {
                if (vg.Icon == null)
                    continue;

                int texId = _atlas.Find(vg.Icon as Texture2D);

                // Only discovered hexes whose ground id equals vg.MapID take the terrain texture;
                // the rest keep the undiscovered one.
                foreach (Hex discHex in Game.Map.Grounds.Select(p => p == vg.MapID).Intersect(discoveredTiles))
                {
                    _tacticalTiles[discHex].Ground = texId;
                }

                foreach (Hex fogHex in Game.Map.Grounds.Select(p => p == vg.MapID).Intersect(discoveredAndNotVisibleTiles))
                {
                    _tacticalTiles[fogHex].Color = FogColor;
                }
            }

            // streets
            IEnumerable<Hex> streetHexes;
            foreach (int streetId in Game.Map.Streets.StreetDefintions.GetKeys())
            {
                StreetLayer lc = Game.Map.Streets;

                // Street pieces are placed on discovered hexes only; the tileset picks a piece
                // from the street layer around each hex.
                streetHexes = lc.Select(p => p == streetId).Intersect(discoveredTiles);
                foreach (Hex streetHex in streetHexes)
                    _tacticalTiles[streetHex].Street = _streetTileset.GetStreetTile(Game.Map.Streets, streetHex);
            }

            // units
            foreach (int team in Game.Units.GetTeams())
            {
                // The team's tint is computed once per team and reused for all its units.
                Color teamColor = GetTileColor(_unitMgrComponent.GetUnitColor(team));
                foreach (Unit unit in Game.Units.GetUnitsOfTeam(team))
                {
                    if (!unit.Placement.IsOnMap)
                        continue;

                    if (!visLayer.IsVisible(unit.Placement.Position))
                        continue;

                    // Units that are off the map, outside current visibility or hidden from the
                    // viewing team are left off the overlay.
                    if (unit.IsHiddenFor(visLayer.Team))
                        continue;

                    // This lookup has no ContainsKey check, so a VisualTemplate missing from the
                    // lookup throws KeyNotFoundException.
                    VisualUnit vu = _visualUnitLookup[unit.Template.VisualTemplate];

                    if (vu.IconBase == null)
                        continue;

                    int texId = _atlas.Find(vu.IconBase as Texture2D);
                    foreach (Hex hex in unit.Placement.BlockedHexes)
                    {
                        TacticalTile ttile = _tacticalTiles[hex];
                        ttile.Ground = texId;
                        ttile.Color = teamColor;
                        // Every hex a unit blocks gets its base texture and team tint, and any
                        // street there is cleared.
                        ttile.Street = null;
                    }

                    if (vu.Icon == null)
                        continue;

                    // The icon goes only on the unit's Position hex, not on all the hexes it
                    // blocks.
                    _tacticalTiles[unit.Placement.Position].Icon = _atlas.Find(vu.Icon as Texture2D);
                }
            }

            // map object
            foreach (Core.MapObjects.MapObject mapObj in Game.MapObjects.GetMapObjects())
            {
                if (!visLayer.IsVisible(mapObj.Position))
                    continue;

                if (!_mapObjectLookup.ContainsKey(mapObj.Name))
                    continue;

                MapObjectTemplate mot = _mapObjectLookup[mapObj.Name];

                // Map objects run after units, so a hovering icon replaces a unit icon on the same
                // hex. It is set even when the object has no Icon.
                if (mot.HoveringIcon != null)
                    _tacticalTiles[mapObj.Position].Icon = _atlas.Find(mot.HoveringIcon as Texture2D);

                if (mot.Icon == null)
                    continue;

                int texId = _atlas.Find(mot.Icon as Texture2D);
                foreach (Hex hex in mapObj.BlockedHexes)
                {
                    TacticalTile ttile = _tacticalTiles[hex];
                    // Blocked hexes that yield no tile are skipped.
                    if (ttile != null)
                        ttile.Ground = texId;
                }
            }

        }

        void CreateTacticalMeshes()
        {
            ClearRenderJobs();

            // cos 30 ≈ 0.866 converts texture aspect ratio into quad height for a hex of width 1.
            float cos30 = Mathf.Sqrt(3) / 2;
            Material material = new Material(IconMaterial);
            material.mainTexture = _atlas.AtlasTexture;
            // Queues 4000, 4001 and 4002 draw ground, then streets, then icons. Icons use
            // groundMaterial, a copy of the atlas material.
            material.renderQueue = 4000;
            material.color = new Color(1f, 1f, 1f);

            Material mirroredMaterial = new Material(StreetMaterial);
            mirroredMaterial.renderQueue = 4001;
            mirroredMaterial.color = new Color(1f, 1f, 1f);

            Material groundMaterial = new Material(material);
            groundMaterial.renderQueue = 4002;

            _groundMeshSrc.Clear();
            _iconMeshSrc.Clear();
            _streetMeshSrc.Clear();

            foreach (Hex hex in _tacticalTiles.Keys)
            {
                TacticalTile tile = _tacticalTiles[hex];

                if (tile.Ground >= 0)
                {
                    Rect region = _atlas.GetRegion(tile.Ground);
                    // A square texture (ratio 1) gives 1 / 0.866 ≈ 1.155; the height never goes
                    // below 1.025.
                    float ratio = Mathf.Max(1.025f, _atlas.GetRatio(tile.Ground) / cos30);
                    Vector2 size = new Vector2(1f, ratio);

                    _groundMeshSrc.PushQuad(hex, tile.Color, HexEdge, region, size);
                }

                if (tile.Icon >= 0)
                {
                    Rect region = _atlas.GetRegion(tile.Icon);
                    // Icon quads have no minimum height and are scaled by IconBaseSize below.
                    float ratio = _atlas.GetRatio(tile.Icon) / cos30;
                    Vector2 size = new Vector2(1f, ratio);
                    size *= _atlas.GetSize(tile.Icon).x / IconBaseSize;

                    _iconMeshSrc.PushQuad(hex, Color.white, HexEdge, region, size);
                }

                if (tile.Street.HasValue)
                {
                    StreetTileset.StreetTile st = tile.Street.Value;
                    _streetMeshSrc.PushHex(hex, st.Uv, st.Rotation, HexEdge, UvEdge);
                }
            }

            // Each mesh source can yield several meshes. Ground and street jobs share one list and
            // icons have their own, so Render draws icons after both.
            foreach (Mesh m in _groundMeshSrc)
                _tacticalGroundRenderJobs.Add(new RenderJob(m, material, 0));

            foreach (Mesh m in _streetMeshSrc)
                _tacticalGroundRenderJobs.Add(new RenderJob(m, mirroredMaterial, 0));

            foreach (Mesh m in _iconMeshSrc)
                _tacticalIconRenderJobs.Add(new RenderJob(m, groundMaterial, 0));
        }

        /// <summary>
        /// The old jobs are destroyed before the lists are cleared, so each rebuild replaces the
        /// previous meshes rather than adding to them.
        /// </summary>
        private void ClearRenderJobs()
        {
            foreach (RenderJob job in _tacticalGroundRenderJobs)
                job.Destroy();
            _tacticalGroundRenderJobs.Clear();

            foreach (RenderJob job in _tacticalIconRenderJobs)
                job.Destroy();
            _tacticalIconRenderJobs.Clear();

        }


        void Render()
        {
            // The overlay follows the GameObject's position and rotation at unit scale; the zero
            // offset adds nothing.
            Matrix4x4 transformMatrix = new Matrix4x4();
            transformMatrix.SetTRS(
                gameObject.transform.position + new Vector3(0f, 0f, 0f),
                gameObject.transform.rotation,
                Vector3.one);

            foreach (RenderJob job in _tacticalGroundRenderJobs)
                job.Render(transformMatrix, false);

            foreach (RenderJob job in _tacticalIconRenderJobs)
                job.Render(transformMatrix, false);
        }


        internal void SetAlpha( float alpha )
        {
            // Jobs that already exist update at once; jobs from later rebuilds get the value in
            // Rebuild.
            _alpha = alpha;

            UpdateTransparency();
        }

        void UpdateTransparency()
        {
            
            foreach ( RenderJob job in _tacticalGroundRenderJobs )
                job.Material.SetFloat("_Transparency", _alpha);

            foreach ( RenderJob job in _tacticalIconRenderJobs )
                job.Material.SetFloat("_Transparency", _alpha);
        }

        /// <summary>
        /// Ground and Icon are atlas indices where -1 means none, and a null Street means no street
        /// piece.
        /// </summary>
        public class TacticalTile
        {
            public Color Color;
            public int Ground;
            public int Icon;
            public StreetTileset.StreetTile? Street = null;

            public TacticalTile Clone()
            {
                // All fields are value types, so the copy shares nothing with the original.
                return new TacticalTile() { Color = Color, Ground = Ground, Icon = Icon, Street = Street };
            }
        }

    }
}
