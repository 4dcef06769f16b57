/*
 * Base for components that draw map geometry. Loading a map sets ForceRebuild. The next
 * UpdateComponent then sizes a grid of render-job regions over the map, lets the subclass fill it
 * in Rebuild, and from then on every frame draws the jobs in regions that overlap the view's
 * visible area.
 */
using System;
using GalsaNia.BW.Game.Unity.Rendering;
using Pixelpracht.Geometry2D;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    public abstract class RenderComponent : GameComponent
    {
        /// <summary>
        /// Map cells per region side. In the base PrepareJobRegistry, zero or below gives a single
        /// region covering the whole map.
        /// </summary>
        public int RegionSize = -1;

        public bool ForceRebuild;

        protected SpatialRegistry<RenderJob> _renderJobs;

        protected GameViewComponent _view;

        /// <summary>
        /// Bit flags stored per region in the job registry.
        /// </summary>
        protected enum RegionFlags
        {
            Any = 0,
            Dirty = 1 << 0
        }

        #region Unity methods

        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
                return false;

            _view = GameApp.Components.Find<GameViewComponent>();
            if (!_view)
                return false;

            // register events
            Game.Map.OnMapLoaded += OnMapLoaded;

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            // unregister events
            Game.Map.OnMapLoaded -= OnMapLoaded;
        }

        public override void UpdateComponent(float dt)
        {
            base.UpdateComponent(dt);

            // rebuild meshes if required
            if (ForceRebuild)
            {
                // Cleared before rebuilding, so a map change raised during Rebuild still requests
                // another rebuild on the next update.
                ForceRebuild = false;
                PrepareJobRegistry(RegionSize);
                Rebuild();
            }

            // render
            Render();
        }

        #endregion

        protected abstract void Rebuild();

        protected virtual void OnMapLoaded(object sender, EventArgs e)
        {
            ForceRebuild = true;
        }

        protected virtual void PrepareJobRegistry(int regionSize)
        {
            int width = 1;
            int height = 1;

            if (regionSize > 0)
            {
                // Example: a map 50 wide with regionSize 16 gives ceil(3.125) = 4 region columns.
                width = Mathf.CeilToInt((float)Game.Map.Width / (float)regionSize);
                height = Mathf.CeilToInt((float)Game.Map.Height / (float)regionSize);
            }
            else
            {
                regionSize = int.MaxValue;
            }

            // An existing registry with matching dimensions is emptied and reused instead of
            // reallocated.
            if (_renderJobs == null || _renderJobs.Width != width || _renderJobs.Height != height || _renderJobs.RegionSize != regionSize)
                _renderJobs = new SpatialRegistry<RenderJob>(width, height, regionSize);
            else
                _renderJobs.Clear();
        }

        protected virtual void Render()
        {
            // Nothing is drawn until the first rebuild has created the registry.
            if (_renderJobs == null)
                return;

            int numRendered = 0;
            Rectangle2D visibleRect = _view.GetVisibleArea();

            Matrix4x4 transform = new Matrix4x4();
            // Jobs are drawn at this object's position and rotation, with unit scale.
            transform.SetTRS(gameObject.transform.position, gameObject.transform.rotation, Vector3.one);

            foreach (RenderJob job in _renderJobs.GetEntries(visibleRect, 0))
            {
                job.Render(transform, true);
                numRendered++;
            }
        }
    }
}
