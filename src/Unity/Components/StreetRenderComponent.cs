/*
 * Draws the street overlay. A change to the map's street area sets ForceRebuild, and each rebuild
 * builds one mesh set per entry in Materials. Material index i draws street id i + 1, and all of
 * them use render queue 2500. Each street hex gets its UV and rotation from StreetTileset, and the
 * resulting meshes are added as render jobs to the first render region.
 */
using UnityEngine;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.Terrain;

namespace GalsaNia.BW.Game.Unity.Components
{
	[AddComponentMenu("GalsaNia/Battleworlds/Rendering/Street")]
	public class StreetRenderComponent : RenderComponent
	{
		public float UvEdge = 0.125f;
		public float BorderHeight = 0.25f;
		public float TextureWorldUnits = 12;
		public Material[] Materials;

		private StreetTileset _streetTiles = new StreetTileset();

		/// <summary>
		/// Subscribes to street changes only when the base initialization succeeds.
		/// DeinitializeComponent unsubscribes whether or not that happened.
		/// </summary>
		public override bool InitializeComponent()
		{
			if (!base.InitializeComponent())
				return false;

			Game.Map.Streets.OnAreaChanged += OnStreetsChanged;

			return true;
		}

		public override void DeinitializeComponent()
		{
			base.DeinitializeComponent();

			Game.Map.Streets.OnAreaChanged -= OnStreetsChanged;
		}

		private void OnStreetsChanged(object sender, Game.Core.AreaChangeEventArgs e)
		{
			ForceRebuild = true;
		}

		protected override void Rebuild()
		{
			var timeLog = new TimeLog();
			CreateMeshes(2500);
		}

		private void CreateMeshes(int baseRenderQueue)
		{
			_renderJobs.Clear();

			// Street ids start at 1, so Materials[0] draws street 1 and Materials[1] draws street
			// 2.
			for (var i = 0; i < Materials.Length; i++)
			{
				var m = Materials[i];
				m.renderQueue = baseRenderQueue;
				CreateStreetMesh(i + 1, m);
			}
		}

		private void CreateStreetMesh(int streetId, Material material)
		{
			var hexes = Game.Map.Streets.GetStreetHexes(streetId);
			if (hexes.Count > 0)
			{
				Debug.Log("Street ID " + streetId + " contains " + hexes.Count + " fields!");
				var meshSource = new HighlightHexMeshSource();

				foreach (var hex in hexes)
				{
					var streetTile = _streetTiles.GetStreetTile(Game.Map.Streets, hex);
					// Each hex is placed at height 0 facing North, so the tile's own rotation
					// decides its orientation.
					meshSource.PushHex(new Core.HexField(hex.X, hex.Y, 0, Core.SegmentDirection.North), streetTile.Uv, streetTile.Rotation, HexEdge, UvEdge);
				}

				var region = _renderJobs[0];
				foreach (var mesh in meshSource)
				{
					region.Add(new RenderJob(mesh, material, 0));
				}
			}
		}
	}
}
