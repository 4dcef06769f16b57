/*
 * Draws a minimap of the hex map with a dedicated camera: terrain, units, buildings and streets
 * become render jobs, and an outline of the main view's visible area is drawn over them. Map,
 * visibility and unit events, and the Show setters, only set ForceRebuild. UpdateComponent then
 * rebuilds the jobs if a visibility layer exists, and it clears the flag at the end of every
 * frame. The camera is enabled only on frames where ForceRebuild was set or the view outline
 * changed enough. InitializeComponent must run first, since it finds the view and unit manager and
 * creates the layered materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Extensions;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Terrain;
using GalsaNia.BW.Game.Unity.Units;

namespace GalsaNia.BW.Game.Unity.Components {

	[AddComponentMenu("GalsaNia/Battleworlds/Rendering/Minimap")]
	public class MinimapRenderComponent : GameComponent {

		/// <summary>
		/// Quad sizes for a unit's black outline and its colored core; buildings use both scaled by
		/// 1.5.
		/// </summary>
		public float UnitBoundarySize = 1.0f;
		public float UnitCoreSize = 0.8f;
		public float StreetWidth = 0.3f;
		/// <summary>
		/// Fraction of the camera's orthographic size used as the outline's colored line width; the
		/// black line under it is three times as wide.
		/// </summary>
		public float CameraGuideStrength = 0.05f;
		/// <summary>
		/// Maps whose larger side is below this many hexes get one mesh hex per field. A 40 by 60
		/// map has 60 &gt;= 50, so it is drawn as one texture with a pixel per field.
		/// </summary>
		public int FastGroundThreshold = 50;

		/// <summary>
		/// When set, every update rebuilds and renders.
		/// </summary>
		public bool AlwaysRebuild = false;

		public Color StreetColor = Color.gray;
		public Color ViewGizmoColor = Color.cyan;
		
		public bool ForceRebuild = false;

		public Material Material;
		public Material TerrainTexMaterial;
		private Material _terrainMat;
		private Material _streetsMat;
		private Material _unitMat;
		private Material _viewGizmoMat;
		private RenderJob _viewGizmo;

		public Camera Camera;

		private GameViewComponent _view;
		private UnitManagerComponent _unitMgrComponent;

		private ColorHexMeshSource _colorHexMeshSrc = new ColorHexMeshSource();
		private LineMeshSource _lineMeshSrc = new LineMeshSource();

		private List<RenderJob> _minimapRenderJobs = new List<RenderJob>();

		public bool ShowUnits = true;
		public bool ShowBuildings = true;
		public bool ShowStreets = true;
		public bool ShowTerrain = true;

		/// <summary>
		/// Visible area of the last outline that caused a render, compared with the current one to
		/// decide whether to render again.
		/// </summary>
		private Pixelpracht.Geometry2D.Rectangle2D _lastGizmoPos = new Pixelpracht.Geometry2D.Rectangle2D();
		
		/// <summary>
		/// Returns false, without subscribing or creating materials, when either required component
		/// is missing.
		/// </summary>
		public override bool InitializeComponent() {
			_unitMgrComponent = GameApp.Components.Find<UnitManagerComponent>();
			_view = GameApp.Components.Find<GameViewComponent>();

			if (_unitMgrComponent == null || _view == null) {
				return false;
			}

			Game.Map.OnMapLoaded += OnMapLoaded;
			Game.Map.Visibility.CurrentVisiblityChanged += OnVisiblityChanged;
			Game.Map.Grounds.OnAreaChanged += OnMapChanged;
			Game.Map.Trigger.Global.UnitEntered += OnUnitChangedPosition;
			Game.Map.Trigger.Global.UnitLeft += OnUnitChangedPosition;

			CreateMaterials();

			return true;
		}

		public override void DeinitializeComponent() {
			base.DeinitializeComponent();
			
			_unitMgrComponent = null;
			_view = null;

			Game.Map.OnMapLoaded -= OnMapLoaded;
			Game.Map.Visibility.CurrentVisiblityChanged -= OnVisiblityChanged;
			Game.Map.Grounds.OnAreaChanged -= OnMapChanged;
			Game.Map.Trigger.Global.UnitEntered -= OnUnitChangedPosition;
			Game.Map.Trigger.Global.UnitLeft -= OnUnitChangedPosition;
		}

		/// <summary>
		/// Render queues 4000 to 4004 fix the draw order: terrain texture, terrain hexes, streets,
		/// units, then the view outline on top. The four private materials are copies of Material,
		/// so each queue change leaves the template alone.
		/// </summary>
		void CreateMaterials()
		{
			TerrainTexMaterial.renderQueue = 4000;

			_terrainMat = new Material(Material);
			_terrainMat.renderQueue = 4001;

			_streetsMat = new Material(Material);
			_streetsMat.renderQueue = 4002;

			_unitMat = new Material(Material);
			_unitMat.renderQueue = 4003;

			_viewGizmoMat = new Material(Material);
			_viewGizmoMat.renderQueue = 4004;
		}

		/// <summary>
		/// Each setter only flags a rebuild; the change shows on the next UpdateComponent.
		/// </summary>
		public void SetShowUnits(bool enabled)
		{
			ShowUnits = enabled;
			ForceRebuild = true;
		}

		public void SetShowBuildings(bool enabled)
		{
			ShowBuildings = enabled;
			ForceRebuild = true;
		}

		public void SetShowStreets(bool enabled)
		{
			ShowStreets = enabled;
			ForceRebuild = true;
		}

		public void SetShowTerrain(bool enabled)
		{
			ShowTerrain = enabled;
			ForceRebuild = true;
		}

		void OnMapChanged(object sender, AreaChangeEventArgs e)
		{
			ForceRebuild = true;
		}

		void OnMapLoaded(object sender, EventArgs e)
		{
			ForceRebuild = true;
		}

		void OnVisiblityChanged(object sender, EventArgs e)
		{
			ForceRebuild = true;
		}

		/// <summary>
		/// Moves on fields the current layer can't see don't change the minimap, so they don't
		/// trigger a rebuild.
		/// </summary>
		void OnUnitChangedPosition(object sender, Core.Layers.UnitFieldEventArgs e)
		{
			if (Game.Map.Visibility.CurrentLayer.IsVisible(e.Field))
			{
				ForceRebuild = true;
			}
		}

		public override void UpdateComponent(float dt)
		{
			if (AlwaysRebuild)
			{
				ForceRebuild = true;
			}

			// Rebuild needs the current visibility layer to color fields and filter units.
			if (ForceRebuild && Game.Map.Visibility.CurrentLayer != null)
			{
				Rebuild();
			}
			
			// Because of short-circuiting, UpdateViewGizmo isn't called on frames with
			// ForceRebuild set, so the outline mesh and _lastGizmoPos keep their earlier state
			// then.
			if (ForceRebuild || UpdateViewGizmo())
			{
				Camera.enabled = true;
				Render();
			}
			else
			{
				Camera.enabled = false;
			}

			// Cleared even when Rebuild was skipped because no visibility layer existed.
			ForceRebuild = false;
		}

		/// <summary>
		/// Colored line width of the last rendered outline; zooming the minimap camera changes it
		/// and forces a render.
		/// </summary>
		private float _lineWidth = 0;
		/// <summary>
		/// Builds a new outline mesh on every call and returns true only when the line width
		/// changed or the visible area moved or resized enough.
		/// </summary>
		private bool UpdateViewGizmo() {
			// After the first call, Destroy is called on the existing job and the same job object
			// then gets a new mesh below; the first call creates the job with no mesh.
			if (_viewGizmo != null) {
				_viewGizmo.Destroy();
			} else {
				_viewGizmo = new RenderJob(null, _viewGizmoMat, LayerMask.NameToLayer("Minimap"));
			}

			LineMeshSource lineMeshSrc = new LineMeshSource();
			float lineWidth = Camera.orthographicSize * 3 * CameraGuideStrength;
			Color lineColor = Color.black;
			// Two passes draw the same four edges: first a wide black line, then a thinner
			// ViewGizmoColor line over it. With orthographicSize 30 and strength 0.05 the widths
			// are 4.5, then 1.5.
			for (int i = 0; i < 2; i++) {
				lineMeshSrc.PushLine(_view.TopLeftWorld, _view.TopRightWorld, lineColor, lineWidth);
				lineMeshSrc.PushLine(_view.TopRightWorld, _view.BottomRightWorld, lineColor, lineWidth);
				lineMeshSrc.PushLine(_view.BottomRightWorld, _view.BottomLeftWorld, lineColor, lineWidth);
				lineMeshSrc.PushLine(_view.BottomLeftWorld, _view.TopLeftWorld, lineColor, lineWidth);
				lineWidth = Camera.orthographicSize * CameraGuideStrength;
				lineColor = ViewGizmoColor;
			}
			_viewGizmo.Mesh = lineMeshSrc[0];

			// After Constrain against the last rendered area, the remaining area is divided by the
			// larger of the two areas. With a base of 100 and 85 left, the ratio is 0.85 < 0.90,
			// so the outline renders again; 95 left gives 0.95 and no render.
			Pixelpracht.Geometry2D.Rectangle2D lastGizmoPos = _view.GetVisibleArea();
			double baseArea = Math.Max(lastGizmoPos.Area, _lastGizmoPos.Area);
			lastGizmoPos.Constrain(_lastGizmoPos);
			double constrainedArea = lastGizmoPos.Area;
			double areaChange = (constrainedArea / baseArea);
			// lineWidth here is the colored line's width, which follows the camera's
			// orthographicSize.
			if (areaChange > 1.10 || areaChange < 0.90 || lineWidth != _lineWidth) {
				_lineWidth = lineWidth;
				// Asks the view for a fresh area, because lastGizmoPos was altered by Constrain.
				_lastGizmoPos = _view.GetVisibleArea();
				return true;
			}
			return false;
		}

		void Render()
		{
			Matrix4x4 matrix = Matrix4x4.identity;
			// All jobs share the component's position and rotation at unit scale.
			matrix.SetTRS(gameObject.transform.position + new Vector3(0, 0, 0), gameObject.transform.rotation, Vector3.one);

			foreach (RenderJob job in _minimapRenderJobs)
			{
				job.Render(Camera, matrix);
			}

			if (_viewGizmo != null) {
				_viewGizmo.Render(Camera, matrix);
			}
		}

		/// <summary>
		/// Color for fields that are discovered but not visible: saturation cut to 30%, brightness
		/// halved and blue raised by 0.2.
		/// </summary>
		Color GetFogColor(Color baseColor)
		{
			Pixelpracht.Drawing.Color darken = ColorExtension.toPixelprachtColor(baseColor);
			darken.Saturation *= 0.3;
			darken.Brighness *= 0.5;
			darken.Blue += 0.2;
			return ColorExtension.ToUnityColor(darken);
		}

		/// <summary>
		/// Buildings take the team color with saturation doubled and brightness raised 1.5 times.
		/// </summary>
		Color GetBuildingColor(Color baseColor)
		{
			Pixelpracht.Drawing.Color darken = ColorExtension.toPixelprachtColor(baseColor);
			darken.Saturation *= 2.0;
			darken.Brighness *= 1.5;
			return ColorExtension.ToUnityColor(darken);
		}

		void Rebuild()
		{
			foreach (RenderJob job in _minimapRenderJobs)
			{
				job.Destroy();
			}

			_minimapRenderJobs.Clear();

			// Each column adds 1.5 and each row 2·sin 60° ≈ 1.732, so a 20 by 10 map spans 30 by
			// about 17.3. The orthographic half-height is half the larger value, 15, and the
			// camera sits over the middle of that area at negative z.
			float minWidth = Game.Map.Width * (3.0f / 2.0f);
			float minHeight = Game.Map.Height * ((float)Math.Sin(Math.PI / 3) * 2);

			Camera.orthographic = true;
			Camera.orthographicSize = Mathf.Max(minWidth, minHeight) / 2;

			Camera.gameObject.transform.localPosition = new Vector3((minWidth / 2.0f), 1, (minHeight) / -2.0f);

			int layer = LayerMask.NameToLayer("Minimap");

			if (ShowTerrain)
			{
				// The larger map side picks the path: per-hex meshes below FastGroundThreshold,
				// one texture otherwise.
				if (Math.Max(Game.Map.Width, Game.Map.Height) < FastGroundThreshold)
				{
					_colorHexMeshSrc.Clear();

					_colorHexMeshSrc.Name = "Minimap Terrain";

					AddTerrainHexesFast(_colorHexMeshSrc);

					foreach (Mesh mesh in _colorHexMeshSrc)
					{
						_minimapRenderJobs.Add(new RenderJob(mesh, _terrainMat, layer));
					}
				}
				else
				{
					UpdateGroundTexture();
					_minimapRenderJobs.Add(CreateTerrainTexRenderJob());
				}
			}

			// Cleared again so the unit meshes don't repeat terrain hexes. Units are always built
			// here, because AddUnitQuads checks ShowUnits and ShowBuildings for each unit.
			_colorHexMeshSrc.Clear();
			_colorHexMeshSrc.Name = "Minimap Units";
			AddUnitQuads(_colorHexMeshSrc);

			foreach (Mesh mesh in _colorHexMeshSrc)
			{
				_minimapRenderJobs.Add(new RenderJob(mesh, _unitMat, layer));
			}

			if (ShowStreets)
			{
				_lineMeshSrc.Clear();
				AddStreetHexes(_lineMeshSrc);

				foreach (Mesh mesh in _lineMeshSrc)
				{
					_minimapRenderJobs.Add(new RenderJob(mesh, _streetsMat, layer));
				}
			}
		}

		/// <summary>
		/// Puts _groundTex on one quad spanning hexes (-1,-1) to (Width, Height).
		/// </summary>
		private RenderJob CreateTerrainTexRenderJob()
		{
			int layer = LayerMask.NameToLayer("Minimap");

			TerrainTexMaterial.mainTexture = _groundTex;

			TexturedQuadMeshSource meshSource = new TexturedQuadMeshSource();
			Core.Hex field1 = new Core.Hex(-1, -1);
			Core.Hex field2 = new Core.Hex(Game.Map.Width, Game.Map.Height);

			return new RenderJob(meshSource.BuildQuadMesh(field1, field2), TerrainTexMaterial, layer);
		}

		/// <summary>
		/// One pixel per map field; replaced only when the map size no longer matches.
		/// </summary>
		public Texture2D _groundTex;

		private void UpdateGroundTexture()
		{
			int width = Game.Map.Width;
			int height = Game.Map.Height;

			if (_groundTex == null || _groundTex.width != width || _groundTex.height != height)
			{
				_groundTex = new Texture2D(Game.Map.Width, Game.Map.Height, TextureFormat.ARGB32, false);
			}

			Core.Layers.VisibilityLayer layer = Game.Map.Visibility.CurrentLayer;
			Core.HexFieldMap groundMap = Game.Map.Grounds;

			Dictionary<int, Color> groundColors = new Dictionary<int, Color>();
			Dictionary<int, Color> groundColors_fogOfWar = new Dictionary<int, Color>();

			foreach (VisualGround ground in ResourceCache.Get<VisualGround>("Terrain"))
			{
				groundColors[ground.MapID] = ground.MinimapColor;
				groundColors_fogOfWar[ground.MapID] = GetFogColor(ground.MinimapColor);
			}

			// GetPixels32 lists rows from the bottom of the texture, so filling from field Y =
			// height-1 downward puts map row 0 in the top texture row. Each field writes exactly
			// one pixel.
			Color32[] pixels = _groundTex.GetPixels32();
			int pixel = 0;
			Color32 undiscovered = new Color32(0, 0, 0, 255);

			for (Core.Hex field = new Core.Hex(0, height - 1); field.Y >= 0; field.Y--)
			{
				for (field.X = 0; field.X < width; field.X++)
				{
					Core.Layers.VisibilityLayer.VisNode state = layer[field];
					// Undiscovered fields are black. Discovered ones take their ground color,
					// dimmed by GetFogColor when not visible. A ground id missing from the Terrain
					// resources throws KeyNotFoundException.
					if (!state.Discovered)
					{
						pixels[pixel++] = undiscovered;
					}
					else if (state.Visible)
					{
						pixels[pixel++] = groundColors[groundMap[field]];
					}
					else
					{
						pixels[pixel++] = groundColors_fogOfWar[groundMap[field]];
					}
				}
			}

			_groundTex.SetPixels32(pixels);
			_groundTex.Apply();
		}

		private void AddUnitQuads(ColorHexMeshSource meshSrc)
		{
			// Gathers the fields that are both discovered and visible in the current layer; a hash
			// set keeps the check for each unit cheap.
			HashSet<Core.Hex> visibleFields = new HashSet<Core.Hex>(Game.Map.Visibility.CurrentLayer.Select(p => p.Discovered && p.Visible));

			foreach (int team in Game.Units.GetTeams())
			{
				Color unitColor = _unitMgrComponent.GetUnitColor(team); 
				Color buildingColor = GetBuildingColor(unitColor);

				foreach (Core.Units.Unit unit in Game.Units.GetUnitsOfTeam(team))
				{
					Core.Hex pos = unit.Placement.Position;

					// Units hidden from the layer's team are skipped even on visible fields.
					if(visibleFields.Contains(pos) && !unit.IsHiddenFor(Game.Map.Visibility.CurrentLayer.Team))
					{
						// Facilities are drawn 1.5 times larger in the building color. A facility
						// with ShowBuildings off falls to the next branch and is drawn as a normal
						// unit when ShowUnits is on.
						if (unit.Tags.Has("facility") && ShowBuildings)
						{
							meshSrc.PushQuad(pos, Color.black, GameComponent.HexEdge, UnitBoundarySize * 1.5f); // bounding box
							meshSrc.PushQuad(pos, buildingColor, GameComponent.HexEdge, UnitCoreSize * 1.5f);
						}
						else if (ShowUnits)
						{
							meshSrc.PushQuad(pos, Color.black, GameComponent.HexEdge, UnitBoundarySize); // bounding box
							meshSrc.PushQuad(pos, unitColor, GameComponent.HexEdge, UnitCoreSize);
						}
					}
				}
			}
		}

		private void AddStreetHexes(LineMeshSource meshSrc)
		{
			// Streets are drawn on every discovered field, whether currently visible or not.
			IEnumerable<Core.Hex> discoveredFields = Game.Map.Visibility.CurrentLayer.Select(p => p.Discovered);
			IEnumerable<Core.Hex> streetFields = Game.Map.Streets.Select(p => p > 0);
			
			IEnumerable<Core.Hex> visibleDiscoveredStreets = discoveredFields.Intersect(streetFields);
			
			foreach (Core.Hex field in visibleDiscoveredStreets)
			{
				// Only directions 0 to 2 are followed from each field. A line goes to any
				// neighbour with a street, whether or not that neighbour is discovered.
				for (int dir = 0; dir < 3; dir++)
				{
					Core.Hex neighbour = field.GetNeighbour((Core.SegmentDirection)dir);
					int neighbourStreetIntensity = Game.Map.Streets[neighbour];
					if (neighbourStreetIntensity > 0)
					{
						meshSrc.PushHexLine(field, neighbour, StreetColor, StreetWidth, GameComponent.HexEdge);
					}
				}
			}
		}

		/// <summary>
		/// Colors fields the same way as UpdateGroundTexture, but pushes one hex per discovered
		/// field; undiscovered fields get no hex.
		/// </summary>
		private void AddTerrainHexesFast(ColorHexMeshSource meshSrc)
		{
			Core.Layers.VisibilityLayer layer = Game.Map.Visibility.CurrentLayer;
			Core.HexFieldMap groundMap = Game.Map.Grounds;

			Dictionary<int, Color> groundColors = new Dictionary<int, Color>();
			Dictionary<int, Color> groundColors_fogOfWar = new Dictionary<int, Color>();

			foreach (VisualGround ground in ResourceCache.Get<VisualGround>("Terrain"))
			{
				groundColors[ground.MapID] = ground.MinimapColor;
				groundColors_fogOfWar[ground.MapID] = GetFogColor(ground.MinimapColor);
			}

			foreach (Core.Hex field in groundMap.Keys)
			{
				Core.Layers.VisibilityLayer.VisNode state = layer[field];
				if (state.Discovered)
				{
					if (state.Visible)
					{
						meshSrc.PushHex(field, groundColors[groundMap[field]], GameComponent.HexEdge);
					}
					else
					{
						meshSrc.PushHex(field, groundColors_fogOfWar[groundMap[field]], GameComponent.HexEdge);
					}
				}
			}
		}

		/// <summary>
		/// Takes a point normalized to 0..1 with y counted from the top, converts it to camera
		/// pixels and returns where the ray meets the y = 0 plane; (0.5, 0.5) maps to the point
		/// under the camera's center.
		/// </summary>
		public Vector3 GetWorldPosFromMinimapPoint(Vector2 screenPoint)
		{
			Plane plane = new Plane(Vector3.up, new Vector3());
			Ray ray = Camera.ScreenPointToRay(new Vector2(screenPoint.x * Camera.pixelWidth, (1 - screenPoint.y) * Camera.pixelHeight));
			float distance;
			plane.Raycast(ray, out distance);
			return ray.GetPoint(distance);
		}
	}
}
