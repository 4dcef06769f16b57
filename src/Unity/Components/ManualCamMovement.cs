/*
 * Drives a strategy camera built from two transforms: a root (the parent) that pans over the map,
 * and this camera, which sits at a pitch and distance read from curves by a normalized zoom value,
 * _scrollWheel. Each frame UpdateComponent refreshes the map bounds if flagged, then _Update moves
 * any running tween forward, handles the F1–F4 presets and keyboard movement, and hands off to
 * either the game-camera or the free-camera handler. Zoom changes first call EvaluateCurves to set
 * the target pose and then TweenToTarget to capture the start pose, so the two must run in that
 * order. Map bounds come from the hex grid in UpdateBounds, and ConstrainPosition nudges the root
 * back inside them. A zoom of exactly 0.5 is the tactical view, whose alpha drives the tactical
 * renderer and the colour-correction effects.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Manual Camera")]
    public class ManualCamMovement : GameViewComponent 
    {

        /// <summary>
        /// Multiplies movementVector per second before it is applied to the root.
        /// </summary>
        public float scrollSpeed = 10.0f;
        /// <summary>
        /// Used as degrees-per-axis-unit rate for free-camera rotation and as the dolly distance
        /// per scroll unit in free camera.
        /// </summary>
        public float sensistivity = 45.0f;
        /// <summary>
        /// Scroll input consumed once per frame: _Update resets it to 0 at its end, whether or not
        /// the camera is enabled.
        /// </summary>
        public float deltaScrollSpeed;
        /// <summary>
        /// When true, no movement, pan or scroll is applied, and movementVector is neither scaled
        /// nor reset, so it keeps its value until unlocked.
        /// </summary>
        public bool locked;
        /// <summary>
        /// Set by F4 and cleared by F1–F3. While true, UpdateBounds and CenterViewOn return early.
        /// </summary>
        public bool freeCam;

        /// <summary>
        /// Last applied tactical alpha, kept in 0..1. It is the start value of the next tween.
        /// </summary>
        private float _tacticalAlpha = 0;
        /// <summary>
        /// When true, the running tween leaves the root alone and instead shifts it so the world
        /// point under the cursor stays under the cursor.
        /// </summary>
        private bool _mouseZoom = false;
        /// <summary>
        /// Checked during a tween: if set and the view leaves the bounds, the tween is clamped and
        /// ended early.
        /// </summary>
        private bool _restricted;
        /// <summary>
        /// Start and target values for the tween. The camera pose is interpolated from the start
        /// fields to the target fields over _startTime.._targetTime.
        /// </summary>
        private Vector3 _startRootPosition;
        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private float _startTacticalAlpha;
        private Vector3 _targetRootPosition;
        private Vector3 _targetPosition;
        private Quaternion _targetRotation;
        private float _targetTacticalAlpha;
        /// <summary>
        /// Normalized zoom used as the key into rotationCurve and distCurve. The mouse wheel keeps
        /// it in 0..0.5, while the F3 preset sets 1.0, and exactly 0.5 means the tactical view.
        /// </summary>
        private float _scrollWheel;

        /// <summary>
        /// Replaced by transform.parent in StoreRootPosition. Panning and movement translate this
        /// transform, not the camera itself.
        /// </summary>
        public Transform rootTransform;
        /// <summary>
        /// World point under the cursor when a pan began. Each frame the root moves by _panStart
        /// minus the current cursor point, which keeps that point under the cursor.
        /// </summary>
        private Vector3 _panStart;
        private bool _panning;
        private bool _tweening;
        private float _startTime;
        private float _targetTime;
        /// <summary>
        /// rotationCurve gives the pitch in degrees and distCurve the distance from the root, both
        /// read at _scrollWheel.
        /// </summary>
        public AnimationCurve rotationCurve;
        public AnimationCurve distCurve;
        public AnimationCurve minimapAlpha;
        public GameObject waterNode;

        /// <summary>
        /// Number of hex cells beyond each map edge that the bounds allow.
        /// </summary>
        public int ConstraintMargin = 5;
        public float cameraMoveBaseFactor = 20f;

        /// <summary>
        /// One-shot request: the next UpdateComponent recomputes the bounds and clears it.
        /// </summary>
        public bool UpdateConstraints;
        /// <summary>
        /// World-space corners of the allowed area. While both are equal (for example, never
        /// computed), every constraint check is skipped.
        /// </summary>
        private Vector3 _bottomRightConstraint;
        private Vector3 _topLeftConstraint;

        /// <summary>
        /// Per-frame movement direction set from outside. _Update scales it by deltaTime *
        /// scrollSpeed, applies it to the root and then resets it.
        /// </summary>
        public Vector3 movementVector = new Vector3();

        /// <summary>
        /// Registers the "Water Quality" enum under "Graphics" with Refractive as its default.
        /// </summary>
        public static void InitSettings(SettingsManager settings)
        {
            settings.InitEnum<Water.WaterMode>("Water Quality", "Graphics", Water.WaterMode.Refractive);
        }

        public bool IsMoving
        {
            get { return _panning || _tweening; }
        }

        /// <summary>
        /// Order matters: StoreRootPosition must run before anything uses rootTransform. Zoom 0.2
        /// is evaluated and assigned directly, so the first frame has no tween. The water setting
        /// is registered with the water's current mode as default and then the stored setting is
        /// applied, which requires a Water component under waterNode.
        /// </summary>
        public override bool InitializeComponent()
        {

            StoreRootPosition();
            _scrollWheel = 0.2f;
            EvaluateCurves();
            transform.localPosition = _targetPosition;
            transform.localRotation = _targetRotation;

            Game.Map.OnMapLoaded += Map_OnMapLoaded;
            Game.Map.Grounds.OnAreaChanged += Grounds_OnAreaChanged;

            Water water = waterNode.GetComponentInChildren<Water>();
            GameApp.Settings.InitEnum<Water.WaterMode>("Water Quality", "Graphics", water.m_WaterMode).Changed += this.ManualCamMovement_Changed;
            water.m_WaterMode = GameApp.Settings.GetEnum<Water.WaterMode>("Water Quality").Value;

            return true;
        }

        /// <summary>
        /// Removes exactly the handlers added in InitializeComponent.
        /// </summary>
        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            Game.Map.OnMapLoaded -= Map_OnMapLoaded;
            Game.Map.Grounds.OnAreaChanged -= Grounds_OnAreaChanged;
            GameApp.Settings.GetEnum<Water.WaterMode>("Water Quality").Changed -= this.ManualCamMovement_Changed;
        }

        void ManualCamMovement_Changed(object sender, GalsaNia.BW.Game.Core.Game.ValueChangedEventArgs<Water.WaterMode> e)
        {
            Water water = waterNode.GetComponentInChildren<Water>();
            water.m_WaterMode = e.NewValue;
        }

        void Grounds_OnAreaChanged(object sender, Core.AreaChangeEventArgs e)
        {
            UpdateBounds();
        }

        private void Map_OnMapLoaded(object sender, System.EventArgs e)
        {
            UpdateBounds();
        }

        /// <summary>
        /// The bounds refresh runs before _Update so this frame's constraints use the new bounds.
        /// </summary>
        public override void UpdateComponent(float deltaTime)
        {
            base.UpdateComponent(deltaTime);
            if (UpdateConstraints)
            {
                UpdateBounds();
                UpdateConstraints = false;
            }
            _Update();
        }

        /// <summary>
        /// True after ToggleTacticalView entered the tactical view and saved the previous zoom.
        /// Mouse-wheel zoom clears it, so the next toggle does not restore the old view.
        /// </summary>
        private bool toggledTacticalView;

        /// <summary>
        /// Zoom and root position saved on entering the tactical view, restored by the next toggle.
        /// </summary>
        private float _oldScrollValue;
        private Vector3 _oldRootPosition;

        private void _Update()
        {
            if (_tweening)
            {
                // Fraction of the tween elapsed, e.g. start 10 s, target 11 s, now 10.25 s gives
                // 0.25. It can exceed 1, which is handled by the else branch below.
                float weight = (Time.time - _startTime) / (_targetTime - _startTime);

                // The cursor's world point is taken before the camera moves so the mouse-zoom
                // correction below can compare it with the point after the move.
                Vector3 mousePos = Input.mousePosition;
                Vector3 worldPosition = ScreenToWorld(mousePos);

                if (weight < 1.0f)
                {
                    transform.localPosition = Vector3.Lerp(_startPosition, _targetPosition, weight);
                    transform.localRotation = Quaternion.Lerp(_startRotation, _targetRotation, weight);
                    if (!_mouseZoom)
                    {
                        rootTransform.localPosition = Vector3.Lerp(_startRootPosition, _targetRootPosition, weight);
                    }
                    if (_restricted)
                    {
                        // Leaving the bounds during a restricted tween snaps the root back and
                        // ends the tween at its current pose.
                        if(!IsWithinConstraints())
                        {
                            ApplyConstraints();
                            _tweening = false;
                        }
                    }
                    SetMinimapAlpha(Mathf.Lerp(_startTacticalAlpha, _targetTacticalAlpha, weight));
                }
                else
                {
                    transform.localPosition = _targetPosition;
                    transform.localRotation = _targetRotation;
                    if (!_mouseZoom)
                    {
                        rootTransform.localPosition = _targetRootPosition;
                    }
                    if (_restricted)
                    {
                        ApplyConstraints();
                    }
                    SetMinimapAlpha(_targetTacticalAlpha);
                    _tweening = false;
                }

                // Mouse-zoom correction: if the cursor pointed at (5,0,5) before the move and at
                // (6,0,4) after, the root shifts by (-1,0,1) so the cursor is back over (5,0,5).
                Vector3 postWorldPosition = ScreenToWorld(mousePos);
                if (_mouseZoom)
                {
                    rootTransform.localPosition -= (postWorldPosition - worldPosition);
                }

                // Recomputes the targets from the current _scrollWheel, so the target fields stay
                // consistent with it while tweening.
                EvaluateCurves();
            }

            // Zoom presets on key release: F1 = 0, F2 = 0.4, F3 = 1.0, each tweened over 1 second
            // with the root tweened normally rather than following the cursor.
            if (Input.GetKeyUp(KeyCode.F1))
            {
                freeCam = false;
                _scrollWheel = 0.0f;
                EvaluateCurves();
                TweenToTarget(1f, false, false); 
            }

            else if (Input.GetKeyUp(KeyCode.F2))
            {
                freeCam = false;
                _scrollWheel = 0.4f;
                EvaluateCurves();
                TweenToTarget(1f, false, false);   
            }

            else if (Input.GetKeyUp(KeyCode.F3))
            {
                freeCam = false;
                _scrollWheel = 1.0f;
                EvaluateCurves();
                TweenToTarget(1f, false, false);   
            }
            else if (Input.GetKeyUp(KeyCode.F4))
            {
                freeCam = true;
            }
            
            // Input is only processed while the component's camera is enabled.
            if (camera.enabled)
            {
                if (!locked)
                {
                    // The applied movement is also added to _targetRootPosition so a running tween
                    // or the next constraint pass does not pull the root back.
                    movementVector *= (Time.deltaTime * scrollSpeed);
                    rootTransform.Translate(movementVector, Space.World);
                    _targetRootPosition += movementVector;

                    movementVector = new Vector3();
                    
                    // PageUp/PageDown move the camera itself one world unit per frame, not scaled
                    // by deltaTime, and the same amount is added to the root target.
                    if (Input.GetKey(KeyCode.PageUp))
                        movementVector.y += 1f;
                    if (Input.GetKey(KeyCode.PageDown))
                        movementVector.y -= 1f;

                    transform.Translate(movementVector, Space.World);
                    _targetRootPosition += movementVector;

                    if (freeCam)
                    {
                        FreeCamMode();
                    }
                    else //GameCamMode:
                    {
                        GameCamMode();
                    }
                }
            }
            deltaScrollSpeed = 0;
        }

        /// <summary>
        /// The pan anchor is captured only on the press transition, so holding the button keeps the
        /// original anchor.
        /// </summary>
        public void SetPanning(bool mouseDown)
        {
            if (mouseDown && !_panning)
            {
                _panStart = ScreenToWorld(Input.mousePosition);
            }
            _panning = mouseDown;
        }

        /// <summary>
        /// When not tweening, constraints are enforced every frame. A pan is re-constrained right
        /// after moving. Scrolling lowers _scrollWheel by deltaScrollSpeed, clamps it to 0..0.5
        /// (e.g. 0.45 − (−0.2) = 0.65 → 0.5), and starts a 0.5 s tween that zooms toward the
        /// cursor.
        /// </summary>
        private void GameCamMode()
        {
            if (!_tweening)
            {                
                ApplyConstraints();
            }
            if (_panning)
            {
                Vector3 pan2 = ScreenToWorld(Input.mousePosition);
                rootTransform.Translate(_panStart - pan2, Space.World);

                ApplyConstraints();
            }
            if (deltaScrollSpeed != 0)
            {
                _scrollWheel -= deltaScrollSpeed;
                _scrollWheel = Mathf.Clamp(_scrollWheel, 0f, 0.5f);
                toggledTacticalView = false;
                EvaluateCurves();
                TweenToTarget(0.5f,false,true);                
            }
        }

        /// <summary>
        /// Free camera: the right mouse button yaws around world up and pitches around the local X
        /// axis. The middle button handles its own pan start and stop without the constraints.
        /// Scrolling dollies along the local forward axis by deltaScrollSpeed * sensistivity.
        /// </summary>
        private void FreeCamMode()
        {
            if (Input.GetMouseButton(1))
            {
                Debug.Log("Zoooooom!");
                transform.Rotate(new Vector3(0, 1, 0), Input.GetAxis("Mouse X") * Time.deltaTime * sensistivity, Space.World);
                transform.Rotate(new Vector3(-1, 0, 0), Input.GetAxis("Mouse Y") * Time.deltaTime * sensistivity, Space.Self);
            }
            if (Input.GetMouseButtonDown(2))
            {
                _panStart = ScreenToWorld(Input.mousePosition);
                _panning = true;
            }
            else if (Input.GetMouseButtonUp(2))
            {
                _panning = false;
            }
            if (_panning)
            {
                Vector3 pan2 = ScreenToWorld(Input.mousePosition);
                rootTransform.Translate(_panStart - pan2, Space.World);
            }
            if (deltaScrollSpeed != 0)
            {
                transform.Translate(0, 0, (deltaScrollSpeed * sensistivity), Space.Self);
            }
        }

        /// <summary>
        /// Must run before any use of rootTransform. It also resets the root target to the root's
        /// current position.
        /// </summary>
        public void StoreRootPosition()
        {
            rootTransform = transform.parent;
            _targetRootPosition = rootTransform.localPosition;
        }

        /// <summary>
        /// Captures the current pose as the start, so target fields must be set beforehand. Calling
        /// it mid-tween restarts from the partly interpolated pose. The duration is in seconds of
        /// Time.time.
        /// </summary>
        public void TweenToTarget(float duration, bool constrained, bool mouseZoom)
        {
            _tweening = true;
            _restricted = false;
            _mouseZoom = mouseZoom;
            _startTime = Time.time;
            _targetTime = _startTime + duration;
            _startPosition = transform.localPosition;
            _startRotation = transform.localRotation;
            _startRootPosition = rootTransform.localPosition;
            _startTacticalAlpha = _tacticalAlpha;
        }
        /// <summary>
        /// Three cases: from any other zoom, it saves the zoom and root position and goes to 0.5.
        /// At 0.5 without saved state, it goes to 0.2. After a toggle-in, it restores the saved
        /// zoom and root position.
        /// </summary>
        public void ToggleTacticalView()
        {
            if (!toggledTacticalView)
            {
                if (_scrollWheel != 0.5f)
                {
                    _oldScrollValue = _scrollWheel;
                    _oldRootPosition = rootTransform.localPosition;

                    _scrollWheel = 0.5f;
                    EvaluateCurves();
                    TweenToTarget(1, false, false);
                    toggledTacticalView = true;
                }
                else
                {
                    _scrollWheel = 0.2f;
                    EvaluateCurves();
                    TweenToTarget(1, false, false);                
                }
            }
            else
            {
                _scrollWheel = _oldScrollValue;
                _targetRootPosition = _oldRootPosition;
                EvaluateCurves();
                TweenToTarget(1, false, false);
                toggledTacticalView = false;
            }         
        }

        /// <summary>
        /// The value is clamped before use. The tactical renderer is updated only if one is
        /// registered, and the image effects are always updated.
        /// </summary>
        private void SetMinimapAlpha(float alpha)
        {
            _tacticalAlpha = Mathf.Clamp01(alpha);
            TacticalRenderComponent tacRender = GameApp.Components.Find<TacticalRenderComponent>();
            if (tacRender)
            {
                tacRender.SetAlpha(_tacticalAlpha);

            }
            SetImageFXEnabled(_tacticalAlpha);
        }

        /// <summary>
        /// Looks up the object tagged MainCamera. It enables every ColorCorrectionEffect under it
        /// while alpha is below 1, disables them at 1, and sends each the alpha.
        /// </summary>
        private void SetImageFXEnabled(float tacticalAlpha)
        {
            bool state = tacticalAlpha < 1.0f;
            GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
            MonoBehaviour[] monoBehaviours = cam.GetComponentsInChildren<MonoBehaviour>();
            foreach (MonoBehaviour mb in monoBehaviours)
            {
                string type = mb.GetType().Name;
                if (type == "ColorCorrectionEffect")
                {
                    mb.enabled = state;
                    mb.SendMessage("SetTacticalAlpha", tacticalAlpha);
                }
            }
        }

        /// <summary>
        /// The camera sits at rotation * (0,0,-1) * dist from the root. For example, pitch 90 and
        /// distance 20 give (0,20,0), straight above the root looking down. The tactical alpha
        /// target is 1 only when zoom is exactly 0.5.
        /// </summary>
        private void EvaluateCurves()
        {
            _targetTacticalAlpha = _scrollWheel == 0.5f ? 1 : 0;
            float rotationAngle = rotationCurve.Evaluate(_scrollWheel);
            _targetRotation = Quaternion.Euler(rotationAngle, 0.0f, 0.0f);
            Quaternion rot = Quaternion.Euler(rotationAngle, 0.0f, 0.0f);

            float dist = distCurve.Evaluate(_scrollWheel);
            Vector3 v = new Vector3(0, 0, -1);
            Vector3 target = rot * v;
            _targetPosition = target * dist;
        }

        /// <summary>
        /// Moves the root to the given point over 0.5 s, keeping the current zoom targets.
        /// </summary>
        public void CenterViewOn(Vector3 worldPosition)
        {
            if (freeCam) { return; }
            _targetRootPosition = worldPosition;
            TweenToTarget(0.5f, true, false);
        }

        /// <summary>
        /// Also syncs the root target so a later tween starts from the constrained position.
        /// </summary>
        private void ApplyConstraints()
        {
            rootTransform.localPosition = ConstrainPosition(rootTransform.localPosition);
            _targetRootPosition = rootTransform.localPosition;
        }

        /// <summary>
        /// Overshoot on each side is measured between the TopLeftWorld/BottomRightWorld corners and
        /// the constraint corners, with +z as top. The result is true only if every overshoot is 0,
        /// and false when the bounds are unset.
        /// </summary>
        public bool IsWithinConstraints()
        {
            Vector3 topLeft = TopLeftWorld;
            Vector3 bottomRight = BottomRightWorld;
            if ((_topLeftConstraint - _bottomRightConstraint).magnitude > 0)
            {
                float left = Mathf.Max(0, _topLeftConstraint.x - topLeft.x);
                float right = Mathf.Max(0, bottomRight.x - _bottomRightConstraint.x);
                float top = Mathf.Max(0, topLeft.z - _topLeftConstraint.z);
                float bottom = Mathf.Max(0, _bottomRightConstraint.z - bottomRight.z);
                return (left == 0 && right == 0 && top == 0 && bottom == 0);
            }
            return false;
        }

        /// <summary>
        /// Moves the position by 10% of the overshoot per call, so calling it every frame eases the
        /// root back. For example, overshooting 4 units on the left adds 0.4 to x, and overshooting
        /// at the top lowers z.
        /// </summary>
        public Vector3 ConstrainPosition(Vector3 position)
        {
            Vector3 topLeft = TopLeftWorld;
            Vector3 bottomRight = BottomRightWorld;
            Vector3 res = position;
            if ((_topLeftConstraint - _bottomRightConstraint).magnitude > 0)
            {
                float left = Mathf.Max(0, _topLeftConstraint.x - topLeft.x);
                float right = Mathf.Max(0, bottomRight.x - _bottomRightConstraint.x);
                float top = Mathf.Max(0, topLeft.z - _topLeftConstraint.z);
                float bottom = Mathf.Max(0, _bottomRightConstraint.z - bottomRight.z);

                res.x += (left - right) * 0.1f;
                res.z -= (top - bottom) * 0.1f;
            }

            return res; 
        }
        
        /// <summary>
        /// The bounds span hex cells from (−margin, −margin) to (Width−1+margin, Height−1+margin)
        /// converted to world space, then widened by one HexEdge outward on each side. In free
        /// camera the old bounds are kept.
        /// </summary>
        private void UpdateBounds()
        {
            if (freeCam) { return; }

            Hex topLeft = new Hex(-ConstraintMargin, -ConstraintMargin);
            _topLeftConstraint = HexToWorld(topLeft);

            Hex bottomRight = new Hex(Game.Map.Grounds.Width - 1 + ConstraintMargin, Game.Map.Grounds.Height - 1 + ConstraintMargin); 
            _bottomRightConstraint = HexToWorld(bottomRight);

            float cameraMoveFactor = 1f;
            _topLeftConstraint += new Vector3(-HexEdge * cameraMoveFactor, 0f, HexEdge * cameraMoveFactor);
            _bottomRightConstraint += new Vector3(HexEdge * cameraMoveFactor, 0f, -HexEdge * cameraMoveFactor);
        }
    }
}
