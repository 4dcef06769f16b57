/*
 * Turns the map's highlight sets into animated hex fills, outlines and unit icons. Map events add
 * or remove sets; each added set yields fill meshes with per-hex delays and outline meshes,
 * wrapped in DynamicRenderJobs that share one material per mesh source, while icons for all
 * current sets are rebuilt together using an atlas of unit icons. Removing a set starts the
 * fade-out of its jobs instead of deleting them. Each Render call drops finished jobs, destroys
 * materials no surviving job uses, then advances and draws the rest and the icons.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Unity.Extensions;
using GalsaNia.BW.Game.Unity.Rendering;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Terrain;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// Renders a series of Highlight objects. These define a playing field's movement/action layer,
    /// overlay, etc. It is also responsible for drawing movement prediction arrows, auto-selection
    /// markers, or entity indicators.
    /// </summary>
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Hightlight")]
    public class HighlightRenderComponent : RenderComponent
    {
        #region Inner Classes
        /// <summary>
        /// Represents a single renderjob that may be fading in.
        /// </summary>
        class DynamicRenderJob
        {
            #region Fields
            public HighlightSet Owner;
            public Mesh Mesh;
            public Material Material;
            private HighlightSet.Behavior _style;

            /// <summary>
            /// _outTime counts up during fade-in and down for Instant and Shrink fade-outs; _inTime
            /// counts up only for a Vanish fade-out; both go to the shader together with
            /// _smoothness.
            /// </summary>
            private float _inTime;
            private float _outTime;
            public float _maxTime;
            private float _smoothness;
            private float _delay;

            private bool _fadeOut;

            #endregion

            #region Constructor
            public DynamicRenderJob( HighlightSet owner, Mesh mesh, Material material, float tweenDuration, float smoothness, float delay = 0f )
            {
                _delay = delay;
                _smoothness = smoothness;
                // The fade-in runs to the tween duration plus the smoothness; for example, 0.5 and
                // 0.2 give 0.7 seconds.
                _maxTime = tweenDuration + smoothness;
                _inTime = 0;
                _outTime = 0;
                _style = HighlightSet.Behavior.Instant;
                Mesh = mesh;
                Material = material;
                Owner = owner;
            }
            #endregion

            #region Trigger Out Action
            public void FadeOut( HighlightSet.Behavior style )
            {
                _fadeOut = true;
                // Freezes the current fade-in progress as the ceiling, so a job removed halfway
                // through its fade-in fades out from where it stands.
                _maxTime = _outTime;
                _inTime = 0;
                _style = style;
            }
            #endregion

            #region Is Extinct?
            public bool IsExtinct()
            {
                // Instant and Shrink end when _outTime falls to 0, and Vanish ends when _inTime
                // climbs to the frozen _outTime; a job that is not fading out never becomes
                // extinct.
                return _fadeOut && _inTime >= _outTime;
            }
            #endregion

            #region Progress Time/Animation
            public void Progress()
            {
                if ( _fadeOut )
                {
                    switch ( _style )
                    {
                        case HighlightSet.Behavior.Instant:
                            // The clamp to _smoothness makes Instant drop at once to at most the
                            // smoothness span and count down from there, e.g. from 0.7 straight to
                            // 0.2 on its first frame.
                            _outTime = Mathf.Clamp( _outTime - Time.deltaTime, 0, _smoothness );
                            break;
                        case HighlightSet.Behavior.Shrink:
                            _outTime = Mathf.Clamp( _outTime - Time.deltaTime, 0, _maxTime );
                            break;
                        case HighlightSet.Behavior.Vanish:
                            // Vanish leaves _outTime as it was and fills _inTime up to it, because
                            // _maxTime was set to that frozen value.
                            _inTime = Mathf.Clamp( _inTime + Time.deltaTime, 0, _maxTime );
                            break;
                    }
                }
                else
                {
                    // The delay counts down first; the fade-in clock starts only once the delay
                    // reaches zero or below.
                    if ( _delay > 0 )
                        _delay -= Time.deltaTime;
                    else
                        _outTime = Mathf.Clamp( _outTime + Time.deltaTime, 0, _maxTime );
                }
            }
            #endregion

            #region Render Handling
            /// <summary>
            /// Render this job.
            /// </summary>
            /// <param name="mtx"></param>
            public void Render( Matrix4x4 mtx )
            {
                // Nothing is drawn during the delay; after it, the shader receives both clocks and
                // the smoothness as one vector.
                if ( _delay > 0 ) return;

                Material.SetVector( "_DisplayTime", new Vector3( _inTime, _outTime, _smoothness ) );
                Graphics.DrawMesh( Mesh, mtx, Material, 0 );
            }
            #endregion
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Creates an atlas with all tacs that may appear on the screen.
        /// </summary>
        void CreateTacticalTextureAtlas()
        {
            _atlas = new TextureAtlas();
            foreach ( var vu in ResourceCache.Get<VisualUnit>( "Units" ) )
            {
                // Also fills the name lookup that CreateIcons relies on; the base icon and the
                // icon of each visual unit are added only when they are assigned.
                _visualUnitLookup[vu.unitname] = vu;
                if ( vu.IconBase ) _atlas.Add( vu.IconBase as Texture2D );
                if ( vu.Icon ) _atlas.Add( vu.Icon as Texture2D );
            }

            // Packing runs after every texture is added and before CreateIcons looks any of them
            // up.
            _atlas.Pack();
        }
        #endregion

        #region Fields
        private TacticalMeshSource _iconMeshSrc = new TacticalMeshSource();
        private List<RenderJob> _iconRenderJobs = new List<RenderJob>();
        private List<HighlightSet> _highlightSets = new List<HighlightSet>();
        private Material _iconMat;

        private Dictionary<string, VisualUnit> _visualUnitLookup = new Dictionary<string, VisualUnit>();
        #endregion

        #region Attributes

        /// <summary>
        /// Properties per outline. Specifies a different look on the outfocused-ui (when backtracking for example)
        /// </summary>
        public List<OutlineProperties> OutlineProps = new List<OutlineProperties>();

        /// <summary>
        /// Appearance of a specific set of fields.
        /// </summary>
        public List<HighlightProperties> HighlightProps = new List<HighlightProperties>();

        /// <summary>
        /// Assigns highlight-sets to UV coordinates on the strip-texture.
        /// </summary>
        private Dictionary<HighlightType, Vector2> UvPositions = new Dictionary<HighlightType, Vector2>();
        public float UvEdge = 0.11f;

        public Material OverlayMaterial;
        public Material OutlineMaterial;
        public Material IconMaterial
        {
            get; set;
        }

        private TextureAtlas _atlas;

        /// <summary>
        /// Active overlay fields.
        /// </summary>
        private List<DynamicRenderJob> _dynamicJobs = new List<DynamicRenderJob>();

        /// <summary>
        /// Reference size that icons are scaled against.
        /// </summary>
        public float IconBaseSize = 70f;

        #endregion

        #region Methods
        /// <summary>
        /// Returns false without subscribing when base initialization fails; the icon material made
        /// here is only a template that CreateIcons copies on each rebuild.
        /// </summary>
        public override bool InitializeComponent()
        {
            if ( !base.InitializeComponent() ) return false;

            Game.Map.Highlights.OnSetAdded += Highlights_OnSetAdded;
            Game.Map.Highlights.OnSetRemoved += Highlights_OnSetRemoved;

            IconMaterial = new Material( Shader.Find( "BW/UI/HexOverlay" ) );

            CreateUvTable();
            CreateTacticalTextureAtlas();

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            Game.Map.Highlights.OnSetAdded -= Highlights_OnSetAdded;
            Game.Map.Highlights.OnSetRemoved -= Highlights_OnSetRemoved;
        }

        /// <summary>
        /// Fills the UvPositions table.
        /// </summary>
        void CreateUvTable()
        {
            // Entries are written in pixels and converted to 0..1 coordinates below; several types
            // share one position, such as JAMMED, ATTACK_RANGE, NEUTRAL and ATTACK_RANGE_INSTANT.
            UvPositions[HighlightType.CURSOR] = new Vector2( 0.0f, 20.0f );
            UvPositions[HighlightType.GRID] = new Vector2( 0.0f, 74.0f );
            UvPositions[HighlightType.ACCESSABLE] = new Vector2( 0.0f, 74.0f );
            UvPositions[HighlightType.JAMMED] = new Vector2( 61.0f, 20.0f );
            UvPositions[HighlightType.DANGEROUS] = new Vector2( 61.0f, 74.0f );
            UvPositions[HighlightType.SELECTED_UNIT] = new Vector2( 183.0f, 182.0f );
            UvPositions[HighlightType.ACCESSABLE_MOUSE_OVER] = new Vector2( 0.0f, 20.0f );
            UvPositions[HighlightType.ATTACKABLE_MOUSE_OVER] = new Vector2( 122.0f, 182.0f );
            UvPositions[HighlightType.MOVEDIRECTION] = new Vector2( 0.0f, 128.0f );
            UvPositions[HighlightType.ATTACK_RANGE] = new Vector2( 61.0f, 20.0f );
            UvPositions[HighlightType.NEUTRAL] = new Vector2( 61.0f, 20.0f ); //defend
            UvPositions[HighlightType.ATTACK_RANGE_INSTANT] = new Vector2( 61.0f, 20.0f ); //weapon range
            UvPositions[HighlightType.MAPOBJECT] = new Vector2( 61.0f, 128.0f ); //used for deployment.

            // The keys are copied with ToList because the loop writes back into the same
            // dictionary. Each position is shifted by 30 and 27, divided by 256 and flipped in y,
            // so CURSOR (0, 20) becomes (30/256, 1 - 47/256), about (0.117, 0.816).
            foreach ( var key in UvPositions.Keys.ToList() )
            {
                var pos = UvPositions[key];
                UvPositions[key] = new Vector2( ( pos.x + 30 ) / 256.0f, 1.0f - ( pos.y + 27 ) / 256.0f );
            }
        }

        /// <summary>
        /// Event, that is fired after a new field set is added to the navigation layer.
        /// </summary>
        /// <param name="set"></param>
        void Highlights_OnSetAdded( HighlightSet set )
        {
            // The set is stored before CreateOverlay so that the icon rebuild inside it already
            // includes the new set.
            _highlightSets.Add( set );
            CreateOverlay( set );
            CreateIcons();
        }

        void CreateIcons()
        {
            // sin(60°) is about 0.866 and is used below to stretch each icon's height.
            float sqrt34 = Mathf.Sin( (float)Mathf.PI / 3.0f );


            // Icons are rebuilt from scratch for every stored set on each call, so the cost grows
            // with all entries, not only with the changed set.
            _iconMeshSrc.Clear();
            _iconRenderJobs.Clear();

            foreach ( var hset in _highlightSets )
            {
                foreach ( var entr in hset.Entries )
                {
                    if ( entr.IconName != null )
                    {
                        // An entry's IconName must be a unit name loaded into the lookup;
                        // otherwise the dictionary indexer throws.
                        var idx = _atlas.Find( _visualUnitLookup[entr.IconName].Icon as Texture2D );
                        var size = _atlas.GetRegion( idx );

                        // The height factor is the atlas ratio divided by 0.866, and both axes
                        // then scale by the icon's atlas width over IconBaseSize; a width of 140
                        // with ratio 1 gives about (2, 2.31).
                        var ratio = new Vector2( 1.0f, _atlas.GetRatio( idx ) / sqrt34 );
                        ratio *= _atlas.GetSize( idx ).x / IconBaseSize;


                        _iconMeshSrc.PushQuad( entr.Field, hset.color.ToUnityColor(), GameComponent.HexEdge, size, ratio );
                    }
                }
            }

            // Only one icon material exists at a time; the previous one is destroyed before its
            // replacement is made, and all icon jobs of this rebuild share the new one.
            if ( _iconMat != null ) UnityEngine.Object.Destroy( _iconMat );
            var mat = new Material(IconMaterial);
            _iconMat = mat;
            mat.color = new Color( 1.0f, 1.0f, 1.0f, 0.66f );
            mat.mainTexture = _atlas.AtlasTexture;
            // Queue 2501 draws the icons before the fills at 2700 and the outlines at 2701, since
            // Unity draws lower queues first.
            mat.renderQueue = 2500 + 1; // Over most textures

            foreach ( var mesh in _iconMeshSrc )
            {
                _iconRenderJobs.Add( new RenderJob( mesh, mat ) );
            }
        }

        /// <summary>
        /// Updates the rendering cache of the current active layer. Only call this
        /// on layer/highlight changes. NOT PER FRAME. (FRAMERATE WOULD SUFFER)
        /// </summary>
        void CreateOverlay( HighlightSet set )
        {
            // A set whose type has no HighlightProperties gets no fill, and one with no
            // OutlineProperties gets no outline; icons are rebuilt in either case.
            var props = HighlightProps.Find( prop => prop.Type == set.Type );
            if ( props != null )
            {
                CreateHighlight( set, props );
            }

            var outline = OutlineProps.Find( prop => prop.Type == set.Type );
            if ( outline != null )
            {
                CreateOutline( set, outline );
            }
            CreateIcons();
        }

        void Highlights_OnSetRemoved( HighlightSet set, HighlightSet.Behavior style )
        {
            RemoveOverlay( set, style );
        }

        void RemoveOverlay( HighlightSet set, HighlightSet.Behavior style )
        {
            // Removal rebuilds the icons at once, but the set's fill and outline jobs stay in
            // _dynamicJobs until their fade-out finishes and Render prunes them.
            _highlightSets.Remove( set );
            CreateIcons();
            foreach ( var job in _dynamicJobs.Where( job => job.Owner == set ) )
            {
                job.FadeOut( style );
            }
        }

        void CreateOutline( HighlightSet set, OutlineProperties outline )
        {
            var src = new OutlineHexMeshSource();

            // One material is shared by all meshes of this outline, which is why Render destroys a
            // material only after its last job is gone.
            var mat = new Material( OutlineMaterial );
            mat.renderQueue = 2500 + 201; // Over other textures...

            var col = set.color.ToUnityColor();
            col.a = 1.0f; // IMPORTANT! Otherwise you can't see it...

            src.PushOutline( set.Origin, set.Fields, col, GameComponent.HexEdge );


            foreach ( var mesh in src )
            {

                // Outline jobs get a zero tween duration, so their fade-in lasts only the
                // configured smoothness after the configured delay.
                _dynamicJobs.Add( new DynamicRenderJob( set, mesh, mat, 0.0f, outline.Smoothness, outline.Delay ) );
            }
        }

        /// <summary>
        /// Creates a single overlay based on the passed-in type of highlight.
        /// It incorporates fade-in and grow animations as well as delay between
        /// single hexes related to the distance to the <see cref="HighlightSet.Origin">Origin</see> property.
        /// </summary>
        void CreateHighlight( HighlightSet set, HighlightProperties props )
        {
            var src = new HighlightHexMeshSource();

            var mat = new Material( OverlayMaterial );
            // The set colour's channels, alpha included, become the material colour; the outline
            // path instead forces alpha to 1.
            mat.color = new Color( (float)set.color.Red, (float)set.color.Green, (float)set.color.Blue, (float)set.color.Alpha );
            mat.renderQueue = 2500 + 200; // Over other textures...

            float maxDelay = 0.0f;
            var origin = set.Origin;
            foreach ( var entr in set.Entries )
            {
                var uv = UvPositions[entr.Type];
                var delay = props.CalcDelay( origin, entr.Field );
                // Hexes whose delay exceeds MaxDelay are left out entirely; maxDelay tracks the
                // largest kept delay and becomes the job's tween duration, so its clock runs to
                // that delay plus the smoothness.
                if ( delay <= props.MaxDelay )
                {
                    maxDelay = Mathf.Max( delay, maxDelay );
                    // The per-hex delay is pushed into the mesh, while the job itself is created
                    // with no delay.
                    src.PushHex( entr.Field, uv, (int)entr.Dir, GameComponent.HexEdge, UvEdge, delay );
                }
            }

            foreach ( var mesh in src )
            {
                _dynamicJobs.Add( new DynamicRenderJob( set, mesh, mat, maxDelay, props.Smoothness ) );
            }
        }

        /// <summary>
        /// Renders the component.
        /// </summary>
        protected override void Render()
        {
            base.Render();

            // Extinct jobs are collected before removal so their materials can be checked against
            // the surviving jobs; a material still used by any remaining job is kept.
            var extinct = _dynamicJobs.FindAll( entry => entry.IsExtinct() );
            _dynamicJobs.RemoveAll( entry => entry.IsExtinct() );
            foreach ( var oldMat in extinct.Select( j => j.Material ).Distinct() )
            {
                if ( !_dynamicJobs.Any( j => j.Material == oldMat ) ) UnityEngine.Object.Destroy( oldMat );
            }

            Matrix4x4 mtx = new Matrix4x4();
            foreach ( var job in _dynamicJobs )
            {
                // The same transform-based matrix is rebuilt for each job, and each job is
                // advanced before drawing, so every Render call moves its clocks forward by one
                // Time.deltaTime.
                mtx.SetTRS(
                    /* Translation */ gameObject.transform.position + new Vector3( 0f, 0, 0 ),
                    /* Rotation    */ gameObject.transform.rotation,
                    /* Scale       */ Vector3.one
                );
                job.Progress();
                job.Render( mtx );
            }

            mtx.SetTRS(
                /* Translation */ gameObject.transform.position + new Vector3( 0f, 0, 0 ),
                /* Rotation    */ gameObject.transform.rotation,
                /* Scale       */ Vector3.one
            );

            foreach ( var job in _iconRenderJobs )
            {
                // Icons have no fade state and are drawn after the overlays with the same matrix.
                job.Render( mtx, true );
            }
        }
        #endregion

        #region Rebuild mesh(es) from raw data
        /// <summary>
        /// Rebuilds the highlights from the current map-data.
        /// </summary>
        protected override void Rebuild()
        {
            // Destroys every dynamic-job material and recreates overlays for all sets the map
            // currently holds, so jobs that are fading out are discarded without finishing.
            _iconMeshSrc.Clear();

            foreach ( var oldMat in _dynamicJobs.Select( j => j.Material ).Distinct() )
                UnityEngine.Object.Destroy( oldMat );
            _dynamicJobs.Clear();
            foreach ( var set in Game.Map.Highlights )
                CreateOverlay( set );
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Properties (speed & smoothness...) per Highlightset type.
        /// </summary>
        [System.Serializable]
        public class HighlightProperties
        {
            public float Speed;
            public float MaxDelay;
            public float Smoothness;
            public HighlightType Type;

            public float CalcDelay( Hex origin, Hex field )
            {
                var dist = field.Distance( origin );
                // A Speed of zero or below disables the stagger; otherwise the delay grows with
                // hex distance, e.g. distance 3 at speed 10 gives 0.1 + 0.3 = 0.4.
                if ( Speed <= 0 ) return 0;
                return 0.1f + dist / Speed;
            }
        }

        /// <summary>
        /// Matched to a set by Type; its Smoothness and Delay feed the fade-in of the outline jobs.
        /// </summary>
        [System.Serializable]
        public class OutlineProperties
        {
            public float Smoothness;
            public float Delay;
            public Color Color;
            public HighlightType Type;
        }
        #endregion
    }
}
