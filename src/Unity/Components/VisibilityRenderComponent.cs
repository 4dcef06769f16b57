/*
 * Draws fog of war over the hex map from the current visibility layer. It subscribes to visibility
 * changes and only sets ForceRebuild when they fire. Rebuild clears the render jobs and then, each
 * behind its own switch, adds faded meshes for discovered but not visible hexes, a map boundary
 * mesh and meshes for undiscovered hexes. Every mesh is drawn with a fresh copy of its template
 * material, at render queue 3500 or 3501.
 */
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.Terrain;
using UnityEngine;
using Material = UnityEngine.Material;

namespace GalsaNia.BW.Game.Unity.Components
{
	/// <summary>
	/// This component renders fog of war on hexes and unit visibility.
	/// </summary>
	[AddComponentMenu("GalsaNia/Battleworlds/Rendering/Visibility")]
	public class VisibilityRenderComponent : RenderComponent
	{
		/// <summary>
		/// Template material, copied on each rebuild, for discovered hexes that are out of sight.
		/// </summary>
		public Material InvisibleMaterial;
		/// <summary>
		/// Template used both for undiscovered hexes and for the boundary mesh.
		/// </summary>
		public Material UndiscoveredMaterial;
		/// <summary>
		/// Passed to every PushTransition call as its overlap argument.
		/// </summary>
		private float Overlap = 0.5f;
		public bool CreateInvisible = true;
		public bool CreateUndiscovered = true;
		public bool CreateBoundary = true;

		/// <summary>
		/// The subscription happens only when base initialisation succeeds. Returning false leaves
		/// the handler unattached.
		/// </summary>
		public override bool InitializeComponent()
		{
			if (!base.InitializeComponent())
			{
				return false;
			}

			Game.Map.Visibility.CurrentVisiblityChanged += OnVisiblityChanged;
			return true;
		}

		public override void DeinitializeComponent()
		{
			base.DeinitializeComponent();
			Game.Map.Visibility.CurrentVisiblityChanged -= OnVisiblityChanged;
		}

		private void OnVisiblityChanged(object sender, EventArgs e)
		{
			// No geometry is built here; the flag defers the work to Rebuild.
			ForceRebuild = true;
		}

		protected override void Rebuild()
		{
			_renderJobs.Clear();

			// The invisible layer uses 3500, and the boundary and undiscovered layers use 3501. In
			// Unity a higher renderQueue draws later, so those two layers draw on top.
			var baseRenderQueue = 3500;
			if (CreateInvisible)
			{
				CreateInvisibleMeshes(baseRenderQueue);
			}

			if (CreateBoundary)
			{
				CreateBoundaryMesh(baseRenderQueue + 1);
			}

			if (CreateUndiscovered)
			{
				CreateUndiscoveredMeshes(baseRenderQueue + 1);
			}
		}

		private void CreateInvisibleMeshes(int baseRenderQueue)
		{
			var visib = Game.Map.Visibility.CurrentLayer;
			if (visib == null)
				return;

			var mesh = new FadingHexMeshSource();

			// Each hidden hex gets a full hex, plus one transition toward every visible neighbour.
			// The two flags record whether the neighbours one step counter-clockwise and one step
			// clockwise are also visible.
			foreach (var hex in visib.Select(p => p.Discovered && (!p.Visible)))
			{
				// Push hex blend
				mesh.PushHex(hex, new Vector2(0, 0), GameComponent.HexEdge);


				// Push all existing neighbour blends
				for (int i = 0; i < 6; i++)
				{
					var seg = (SegmentDirection)i;
					if (visib.IsVisible(hex.GetNeighbour(seg)))
					{
						bool n1 = true, n2 = true;
						if (!visib.IsVisible(hex.GetNeighbour(HexField.NextCCW(seg))))
							n1 = false;
						if (!visib.IsVisible(hex.GetNeighbour(HexField.NextCW(seg))))
							n2 = false;
						mesh.PushTransition(hex, seg, GameComponent.HexEdge, Overlap, leftWide: n1, rightWide: n2);
					}
				}
			}

			{
				// Copying the template means setting renderQueue leaves the shared material asset
				// untouched.
				var mat = new Material(InvisibleMaterial);
				mat.renderQueue = baseRenderQueue;
				var job = _renderJobs[0];
				foreach (var m in mesh)
				{
					job.Add(new RenderJob(m, mat, 0));
				}
			}
		}

		private void CreateUndiscoveredMeshes(int baseRenderQueue)
		{
			var visib = Game.Map.Visibility.CurrentLayer;
			if (visib == null)
				return;

			var mesh = new FadingHexMeshSource();

			// Mirrors the invisible pass, but it selects undiscovered hexes and checks discovered
			// neighbours instead.
			foreach (var hex in visib.Select(p => !p.Discovered))
			{
				// Push hex blend
				mesh.PushHex(hex, new Vector2(0, 0), GameComponent.HexEdge);


				// Push all existing neighbour blends
				for (int i = 0; i < 6; i++)
				{
					var seg = (SegmentDirection)i;
					if (visib.IsDiscovered(hex.GetNeighbour(seg)))
					{
						bool n1 = true, n2 = true;
						if (!visib.IsDiscovered(hex.GetNeighbour(HexField.NextCCW(seg))))
							n1 = false;
						if (!visib.IsDiscovered(hex.GetNeighbour(HexField.NextCW(seg))))
							n2 = false;
						mesh.PushTransition(hex, seg, GameComponent.HexEdge, Overlap, leftWide: n1, rightWide: n2);
					}
				}
			}

			{
				var mat = new Material(UndiscoveredMaterial);
				mat.renderQueue = baseRenderQueue;
				var job = _renderJobs[0];
				foreach (var m in mesh)
				{
					job.Add(new RenderJob(m, mat, 0));
				}
			}
		}

		private void CreateBoundaryMesh(int baseRenderQueue)
		{
			var mesh = new FadingHexMeshSource();

			// Reuses the undiscovered material, so the area beyond the edge looks like
			// undiscovered land.
			var mat = new Material(UndiscoveredMaterial);
			mat.renderQueue = baseRenderQueue;
			var job = _renderJobs[0];

			// The corners run from (0,0) to (Width-1, Height-1). A 20×15 map, for example, gives
			// (19,14).
			var tl = new Hex(0, 0);
			var br = new Hex(Game.Map.Width - 1, Game.Map.Height - 1);

			var m = mesh.BuildMatMesh(tl, br, 50);
			job.Add(new RenderJob(m, mat, 0));
		}
	}
}
