/*
 * Turns core game units into scene objects and keeps them in step with game events for the rest of
 * their life. Events from the unit manager put new units in a queue. Each update spawns at most
 * 100 of them, each with a UnitController and a HUD, and all become direct children of this
 * component's transform; the lookup, highlight, fade and per-frame update loops find units only
 * through those children. Selection, hover, busy state, transparency fading, range and highlight
 * overlays, and dead units sinking under CorpseNode are all tracked here. InitializeComponent must
 * run before anything else, because it finds the terrain and bridge renderers and builds the
 * overlays.
 */
namespace GalsaNia.BW.Game.Unity.Components {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using GalsaNia.BW.Game.Unity.Extensions;

    using GalsaNia.BW.Game.Core;
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.Terrain;
    using GalsaNia.BW.Game.Core.Units;
    using GalsaNia.BW.Game.Core.Utils;
    using GalsaNia.BW.Game.Core.Highlights;
    using GalsaNia.BW.Game.Unity.ScriptableObjects;


    [AddComponentMenu("GalsaNia/Battleworlds/Unit Manager")]
    public class UnitManagerComponent : GameComponent {

        /// <summary>
        /// Names marked with '&amp;' are split at '_' by ApplyEffects and then matched against
        /// these keys; the PREFAB values are the resource names the matching effect prefab is
        /// looked up by.
        /// </summary>
        private const string ATTACHMENT_TYPE_EFFECT = "effect";
        private const string EFFECT_TYPE_FIRE = "fireSmall";
        private const string EFFECT_TYPE_FIRE_BIG = "fireBig";
        private const string PREFAB_EFFECT_FIRE = "Effect_Fire";
        private const string PREFAB_EFFECT_FIRE_BIG = "Effect_Fire_Big";

        /// <summary>
        /// When set, spawned units get only their scene object, with no UnitController or HUD, so
        /// the controller-driven loops skip them.
        /// </summary>
        public bool createVisualsOnly = false;

        /// <summary>
        /// Acts as a one-shot trigger: UpdateComponent resets it to false and recolours every unit
        /// from UnitColors by team.
        /// </summary>
        public bool ApplyDebugColors = false;

        public Dictionary<String, VisualUnit> VisualUnits { get; set; }

        public Texture2D HUDTexture;
        public GameObject UnitHUDPrefab;
        public Transform HUDParent;
        public Transform CorpseNode;
        public Color[] UnitColors;
        public Material TrailMaterial;

        public float UnitScale = 1.0f;
        public float HUDScale = 1.0f;

        private Unit _selectedUnit;
        private Unit _hoveredUnit;
        /// <summary>
        /// Filled by UnitManager_OnUnitAdded and emptied in batches by UpdateComponent;
        /// IsLoadingComplete is true only when it is empty.
        /// </summary>
        private Queue<Unit> _unitsToAdd;

        public TerrainRenderComponent Terrain { get {return _terrain;}}
        private TerrainRenderComponent _terrain;
        private BridgeRenderComponent _bridges;
        private Shader _unitDefault;
        private Shader _unitTransparent;

        /// <summary>
        /// Created lazily on the first SetUnitBusy call, so readers must allow for null.
        /// </summary>
        private HashSet<UnitController> _busyUnits;
        private UnitOverlay unitOverlay;
        private AttackRangeOverlay globalRangeOverlay;
        /// <summary>
        /// The opposite of this flag is passed to every unitOverlay.ShowUnitHighlights call.
        /// </summary>
        private bool unitHighlightActive;
        /// <summary>
        /// Saved by ShowUnitRanges so that Units_OnUnitOrderVisualized can apply the same range
        /// display again.
        /// </summary>
        private bool _showUnitRangeState;

        /// <summary>
        /// Units that are moving (registered through SetUnitDynamic); other units close to them are
        /// faded in UpdateFadedUnits.
        /// </summary>
        public List<UnitController> _fadeSources = new List<UnitController>();
        /// <summary>
        /// Units that currently have transparency below full, so UpdateFadedUnits can restore them
        /// once no source is near.
        /// </summary>
        private HashSet<UnitController> _fadedUnits = new HashSet<UnitController>();
        /// <summary>
        /// Fixed world positions, per target unit, that fade that unit; the target itself is
        /// excluded from the dynamic source loop.
        /// </summary>
        private Dictionary<UnitController, HashSet<Vector3>> _staticFadeSources = new Dictionary<UnitController, HashSet<Vector3>>();

        public UnitManagerComponent() {
            _unitsToAdd = new Queue<Unit>();
            unitHighlightActive = false;
        }

        private Dictionary<String, UnityEngine.Object> effects;



        /// <summary>
        /// Effects and shaders are loaded first. If either renderer is missing, the method returns
        /// false before any event is subscribed, so a failed start leaves no handlers attached. The
        /// overlays are built last and depend on the map's highlight and visibility layers.
        /// </summary>
        public override bool InitializeComponent() {
            LoadEffects();

            _unitDefault = Shader.Find("BW/Vehicle/Default");
            _unitTransparent = Shader.Find("BW/Vehicle/Transparent");

            _terrain = GameApp.Components.Find<TerrainRenderComponent>();
            _bridges = GameApp.Components.Find<BridgeRenderComponent>();
            if (_terrain == null || _bridges == null)
                return false;

            this.Game.Units.OnUnitChangedTeam += UnitManager_OnUnitChanged;
            this.Game.Map.Units.OnAreaChanged += Units_OnAreaChanged;
            this.Game.Units.OnUnitAdded       += UnitManager_OnUnitAdded;
            this.Game.Units.OnUnitRemoved     += UnitManager_OnUnitRemoved;
            this.Game.Units.OnUnitSelected    += UnitManager_OnUnitSelected;
            this.Game.Units.OnUnitHighlighted += UnitManager_OnUnitHighlighted;

            this.Game.Map.Visibility.CurrentVisiblityChanged += Visibility_CurrentVisiblityChanged;

            this.Game.Units.OnUnitOrderVisualized += Units_OnUnitOrderVisualized;
            this.Game.Units.OnUnitOrderReceived += Units_OnUnitOrderReceived;

            this.Game.Units.FocusOnUnit += Units_FocusOnUnit;

            this.Game.Units.OnUnitDied += Units_OnUnitDied;

            unitOverlay = new UnitOverlay(Game.Map.Highlights, Game.Map.Visibility);
            globalRangeOverlay = new AttackRangeOverlay(Game.Map.Highlights, Game.Map.Visibility);

            return true;
        }

        private void Units_OnUnitDied (object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.DieEventArgs e) {
            var controller = GetUnitControllerByUnit(e.Unit);
            controller.VisualizeDead();
        }

        private void Units_OnUnitOrderReceived (object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {
            // The overlay is rebuilt from the full unit and map object lists whenever an order
            // arrives.
            unitOverlay.ShowUnitHighlights(Game.Units.GetUnits(), Game.MapObjects.GetMapObjects(), this, !unitHighlightActive);
        }

        private void Units_OnUnitOrderVisualized (object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {
            // The range display is applied again with the last state given to ShowUnitRanges, so
            // ranges follow the unit's new position.
            unitOverlay.ShowUnitHighlights(Game.Units.GetUnits(), Game.MapObjects.GetMapObjects(), this, !unitHighlightActive);
            ShowUnitRanges(_showUnitRangeState);
        }

        /// <summary>
        /// Unsubscribes every handler that InitializeComponent added and clears the unit overlay at
        /// once; the global range overlay is left untouched.
        /// </summary>
        public override void DeinitializeComponent() {
            base.DeinitializeComponent();

            _terrain = null;
            _bridges = null;

            this.Game.Units.OnUnitChangedTeam -= UnitManager_OnUnitChanged;
            this.Game.Map.Units.OnAreaChanged -= Units_OnAreaChanged;
            this.Game.Units.OnUnitAdded       -= UnitManager_OnUnitAdded;
            this.Game.Units.OnUnitRemoved     -= UnitManager_OnUnitRemoved;
            this.Game.Units.OnUnitSelected    -= UnitManager_OnUnitSelected;
            this.Game.Units.OnUnitHighlighted -= UnitManager_OnUnitHighlighted;

            this.Game.Map.Visibility.CurrentVisiblityChanged -= Visibility_CurrentVisiblityChanged;

            this.Game.Units.OnUnitOrderVisualized -= Units_OnUnitOrderVisualized;
            this.Game.Units.OnUnitOrderReceived -= Units_OnUnitOrderReceived;

            this.Game.Units.FocusOnUnit -= Units_FocusOnUnit;

            this.Game.Units.OnUnitDied -= Units_OnUnitDied;

            unitOverlay.Clear(HighlightSet.Behavior.Instant);
        }

        /// <summary>
        /// Every asset under Resources/Effects is stored by its object name. Dictionary.Add throws
        /// if two assets share a name, so these names must be unique.
        /// </summary>
        private void LoadEffects() {
            effects = new Dictionary<string, UnityEngine.Object>();
            UnityEngine.Object[] gameObjects = Resources.LoadAll("Effects");
            foreach (var gameObject in gameObjects) {
                effects.Add(gameObject.name, gameObject);
            }
        }

        private void Units_OnAreaChanged (object sender, GalsaNia.BW.Game.Core.AreaChangeEventArgs e) {
        }

        /// <summary>
        /// A single-hex path is used and swimming is off. If the hex lies below zero and is a
        /// street, both neighbour indices fall outside the array and count as bridge fields, so the
        /// position is raised by the bridge renderer.
        /// </summary>
        public Vector3 GetScenePositionOfField(Hex hex) {
            bool belowBridge;
            Hex[] path = new Hex[] {hex};
            return GetScenePositionOfField(path, 0, out belowBridge, false);
        }

        public Vector3 GetScenePositionOfField(Hex[] pathHexes, int index) {
            bool belowBridge;
            return GetScenePositionOfField(pathHexes, index, out belowBridge);
        }

        /// <summary>
        /// The terrain height comes first. A field counts as below a bridge when it lies under y=0
        /// and is a street. If either path neighbour is also a bridge field (an index outside the
        /// array counts as one), the unit is on the bridge deck: the height is adjusted by the
        /// bridge renderer and returned with no water check. Otherwise, with swimming set, any
        /// point under the water surface is lifted to it. Example: pos.y=-0.4 with water at 0 gives
        /// y=0.
        /// </summary>
        public Vector3 GetScenePositionOfField(Hex[] pathHexes, int index, out bool belowBridge, bool swimming = true) {
            float lvlWaterTopY = _terrain.GetWaterLevel();
            Hex hexCur = pathHexes[index];
            Vector3 pos = _terrain.GetScenePositionOfField(hexCur);
            belowBridge = pos.y < 0 && IsBridgeField(pathHexes, index);


            if (belowBridge) { // check Anfang und Ende
                if (IsBridgeField(pathHexes, index-1) || IsBridgeField(pathHexes, index+1)) {
                    belowBridge = false;
                    _bridges.ModifyGroundHeight(hexCur, ref pos.y);
                    return pos;
                }
            }

            if (swimming && lvlWaterTopY > pos.y) {
                    pos.y = lvlWaterTopY;
            }

            return pos;
        }

        public Vector3 GetSceneNormalOfField(Hex hex) {
            // Any street value above None is treated as a bridge, and a bridge surface is flat, so
            // the normal is straight up.
            if (this.Game.Map.Streets[hex] > Street.None) // bridge
                return Vector3.up;
            return _terrain.GetNormalOfField(hex);
        }

        private bool IsBridgeField(Hex[] pathHexes, int index) {
            // An index outside the path counts as a bridge field, so the ends of a path behave
            // like bridge ends in the neighbour check.
            return index >= pathHexes.GetLength(0) || index < 0 ||  this.Game.Map.Streets[pathHexes[index]] > Street.None;
        }

        public Color GetDustColorOfField(Hex pos) {
            var ground = this.Game.Map.Grounds.GetGroundDefinitionOfField(pos);
            _terrain.GetVisualGround(ground.MapID);
            // The dust tint is the ground's minimap colour, with its alpha set to the ground's
            // dust strength.
            return new Pixelpracht.Drawing.Color(ground.MinimapColor){Alpha = ground.DustStrength}.ToUnityColor();
        }

        //React on visibilty stuff
        private void Visibility_CurrentVisiblityChanged (object sender, EventArgs e) {
        }

        //Decides if unit is visible for the current player
        public bool IsVisible (Unit unit, bool ignoreHidden = false) {
            if (unit == null)
                return false;
            if (!unit.Placement.IsOnMap)
                return false;
            if (Game.Map.Visibility.CurrentLayer == null)
                return false;
            if (!Game.Map.Visibility.CurrentLayer.IsVisible(unit.Placement.Position))
                return false;
            if (ignoreHidden)
                return true;
            if (unit.IsHiddenFor(Game.Map.Visibility.CurrentLayer.Team))
                return false;

            return true;
        }

        /// <summary>
        /// The old hover target is cleared before the new one is set. The selected unit's
        /// controller is then told which unit is hovered, which may be null.
        /// </summary>
        private void UnitManager_OnUnitHighlighted(object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {
            if (_hoveredUnit != null) {
                var uc = GetUnitControllerByUnit(_hoveredUnit);
                if (uc != null)
                    uc.SetHovered(false);
            }

            _hoveredUnit = e.Unit;

            if (_hoveredUnit != null) {
                var uc = GetUnitControllerByUnit(_hoveredUnit);
                if (uc != null)
                    uc.SetHovered(true);
            }

            if (_selectedUnit != null) {
                var uc = GetUnitControllerByUnit(_selectedUnit);
                if (uc != null)
                    uc.SetHoveredUnit(_hoveredUnit);
            }
        }

        private void UnitManager_OnUnitSelected(object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {
            // Deselects the previous unit's controller, selects the new one and passes it the
            // current hover target so it starts in the right state.
            var controller = GetUnitControllerByUnit(_selectedUnit);
            if (controller != null) {
                controller.SetSelected(false);
            }
            _selectedUnit = e.Unit;
            controller = GetUnitControllerByUnit(_selectedUnit);
            if (controller != null)
            {
                controller.SetSelected(true);
                controller.SetHoveredUnit(_hoveredUnit);
            }


            // hack to destroy unit, shortcut: destroy current unit with key combination x + h
            if (GameApp.Mode == GameApplication.ApplicationMode.Debug && Input.GetKey(KeyCode.X) && Input.GetKey(KeyCode.H)
                && _selectedUnit != null && _selectedUnit.Manager != null) {
                // Only in Debug mode with X and H held: this raises the died event for the
                // selected unit, so it goes through the normal death handling.
                _selectedUnit.FireUnitDied (_selectedUnit);
            }
        }

        public void ShowUnitRanges (bool state) {
            _showUnitRangeState = state;
            // The overlay is cleared every time, so calling with false just hides the ranges, and
            // calling with true redraws them from the current unit list.
            globalRangeOverlay.Clear(HighlightSet.Behavior.Instant);
            if (state) {
                var units = Game.Units.GetUnits();
                globalRangeOverlay.ShowAttackRanges(units);
            }
        }

        /// <summary>
        /// Sends the matching trigger event. When switching on, it marks only units on the current
        /// player's team, and none if there is no current player. When switching off, it clears the
        /// mark on every unit. The unit overlay is rebuilt afterwards in both cases.
        /// </summary>
        public void SetHightlight(bool state) {

            unitHighlightActive = state;

            if (state == true) {

                Game.Triggers.SendEvent("_unit_highlight_on");
                if (Game.Processor.CurrentPlayer != null) {
                    int team = Game.Processor.CurrentPlayer.Team;
                    foreach (Transform child in transform) {
                        UnitController uc = child.GetComponent<UnitController> ();
                        if (uc != null) {
                            Unit unit = uc.GetUnit ();
                            if (unit.Team == team) {
                                uc.SetHighlighted (true);
                            }
                        }
                    }
                }
            } else {
                Game.Triggers.SendEvent("_unit_highlight_off");
                foreach (Transform child in transform) {
                    UnitController uc = child.GetComponent<UnitController> ();
                    if (uc != null) {
                        uc.SetHighlighted (false);
                    }
                }
            }
            unitOverlay.ShowUnitHighlights(Game.Units.GetUnits(), Game.MapObjects.GetMapObjects(), this, !unitHighlightActive);
        }

        /// <summary>
        /// Looks through the direct children of the visual template's prefab. The first one tagged
        /// "Wreck" is spawned through the projectile FX spawner and given its effect attachments.
        /// If there is no prefab or no tagged child, the result is null.
        /// </summary>
        public GameObject CreateWreck (String templateName) {
            Logger.Log ("Creating Wreck....",
                        LogLevel.Log);

            var visualTemplate = GetVisualUnitByTypename (templateName);
            GameObject prefabroot = visualTemplate.Prefab;
            if (prefabroot != null) {
                foreach(Transform child in prefabroot.transform) {
                    if(child.gameObject.CompareTag("Wreck")){
                        GameObject go = GalsaNia.BW.Game.Unity.Components.Projectiles.FX.Spawn(child.gameObject);
                        ApplyEffects(go);
                        return go;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the hierarchy depth first, with children before the node itself, so an effect
        /// attached here is not visited again. A node is handled only if its name starts with
        /// '&amp;'. For example, "&amp;effect_fireBig" splits into ["effect","fireBig"], and an
        /// Effect_Fire_Big instance is spawned and placed at the node's local origin with no
        /// rotation.
        /// </summary>
        public void ApplyEffects(GameObject gameObject){
            foreach(Transform childT in gameObject.transform){
                ApplyEffects(childT.gameObject);
            }
            string objName = gameObject.name;
            if(objName.IndexOf('&') != 0)
                return;
            string[] keyword = objName.Substring(1).Split(new Char[]{'_'});

            GameObject effectObj = null;
            switch(keyword[0]){
                case ATTACHMENT_TYPE_EFFECT:
                    switch(keyword[1]){
                        case EFFECT_TYPE_FIRE:
                            effectObj = GalsaNia.BW.Game.Unity.Components.Projectiles.FX.Spawn(effects[PREFAB_EFFECT_FIRE] as GameObject);
                            break;
                        case EFFECT_TYPE_FIRE_BIG:
                            effectObj = GalsaNia.BW.Game.Unity.Components.Projectiles.FX.Spawn(effects[PREFAB_EFFECT_FIRE_BIG] as GameObject);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            if(effectObj == null)
                return;
            effectObj.transform.parent = gameObject.transform;
            effectObj.transform.localRotation = Quaternion.identity;
            effectObj.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Instantiates the visual template's prefab. In preview mode the scale and the vertical
        /// and horizontal offsets come from the template's preview settings. Returns null and logs
        /// a warning if the template has no prefab.
        /// </summary>
        public GameObject CreateVisualUnit (UnitTemplate template, bool preview = false) {   // this function is used for PreviewMenue

            var visualTemplate = GetVisualUnitByTypename (template.VisualTemplate);

            GameObject galleon = visualTemplate.Prefab;
            if (galleon != null) {
                GameObject go = GameObject.Instantiate (galleon) as GameObject;
                if (preview) {
                    go.transform.localScale = Vector3.one * visualTemplate.PreviewScale;
                    go.transform.localPosition = new Vector3 (0f, visualTemplate.PreviewVerticalOffset, visualTemplate.PreviewHorizontalOffset);
                }

                return go;
            }
            Debug.LogWarning ("No Prefab in Visual Unit of " + template.Name);
            return null;
        }


        public GameObject CreateVisualUnit (Unit unit, bool preview = false) {
            // Placement is applied only to units that are on the map.
            GameObject go = CreateVisualUnit(unit.Template, preview);

            if (go != null && unit.Placement.IsOnMap) {

                // Each hex direction step adds a sixth of a full turn (PI/3) about the up axis;
                // direction 2 turns the model by 2*PI/3.
                go.transform.RotateAround(Vector3.up, ((int)unit.Placement.Direction) * Mathf.PI / 3);

                if (_terrain != null && !preview) {
                    // Uses the raw terrain position, with no bridge or water adjustment.
                    go.transform.position = _terrain.GetScenePositionOfField (unit.Placement.Position);
                }
            }

            return go;
        }


        //BaseComponent
        public override bool IsLoadingComplete {
            get {return _unitsToAdd.Count == 0;}
        }
        /// <summary>
        /// The overlay is refreshed once before a spawn batch. At most 100 queued units are created
        /// per call, so a large army appears over several frames while IsLoadingComplete stays
        /// false. Fading, corpses and controllers are then updated in that order.
        /// </summary>
        public override void UpdateComponent(float dt) {
            if (_unitsToAdd.Count > 0) {
                unitOverlay.ShowUnitHighlights(Game.Units.GetUnits(), Game.MapObjects.GetMapObjects(), this, !unitHighlightActive);
            }
            int count = 0;
            while (_unitsToAdd.Count > 0 && count < 100) {
                count++;
                Unit unit = _unitsToAdd.Dequeue ();
                GameObject go = CreateVisualUnit(unit);
                addGameObject (go);
                if (!createVisualsOnly) {
                    addControllers (go, unit);
                }
            }

            UpdateFadedUnits();

            if (_unitsToAdd.Count > 0)
                Debug.Log (_unitsToAdd.Count + " units left to spawn");

            if (ApplyDebugColors) {
                ApplyDebugColors = false;
                debugApplyColors();
            }

            UpdateCorpses(dt);
            UpdateControllers(dt);

        }

        private void UpdateControllers(float dt) {

            foreach (Transform unitNode in transform) {

                UnitController unitController = unitNode.GetComponent<UnitController>();
                if (unitController == null)
                    continue;
                // Each controller receives its unit's visibility, with hidden status taken into
                // account, every frame.
                unitController.ControllerUpdate(IsVisible (unitController.GetUnit(), false));
            }
        }

        /// <summary>
        /// Corpses are left alone while their animation plays. After that they sink 0.25 units per
        /// second and are destroyed once their y reaches -3 or lower.
        /// </summary>
        private void UpdateCorpses(float dt) {

            foreach (Transform unitNode in CorpseNode) {
                if (unitNode.gameObject.animation.isPlaying)
                    continue;
                Vector3 pos = unitNode.gameObject.transform.position;
                if (pos.y <= -3) {
                    Destroy(unitNode.gameObject);
                    continue;
                }
                unitNode.gameObject.transform.position = new Vector3 (pos.x, pos.y - (0.25f * dt), pos.z);
            }
        }

        /// <summary>
        /// Positions are collected in a set, so adding the same position twice has no effect.
        /// </summary>
        internal void AddStaticFadeSource(Vector3 pos, UnitController target) {
            if (!_staticFadeSources.ContainsKey(target)) {
                _staticFadeSources[target] = new HashSet<Vector3>();
            }
            _staticFadeSources[target].Add(pos);
        }

        internal void RemoveStaticFadeSources(UnitController target) {
            _staticFadeSources.Remove(target);
        }

        /// <summary>
        /// Starts at 1 (no fade) and lowers the value toward each nearby source, never below 0.2.
        /// Dynamic sources use 0.75 times the distance and static ones 0.5 times. Example: a
        /// dynamic source 0.8 away gives 0.6, and the transparency is 0.6*2-1=0.2. Facilities and
        /// off-map units are skipped.
        /// </summary>
        private void UpdateFadedUnits() {

            foreach (Transform unitNode in transform) {
                UnitController unitController = unitNode.GetComponent<UnitController>();
                Unit unit = unitController == null ? null : unitController.GetUnit();
                if (unit == null || unit.Tags.Has("facility") || !unit.Placement.IsOnMap)
                    continue;
                float minFadeDist = 1f;
                foreach (UnitController fadeSource in _fadeSources) {
                    if (fadeSource.transform != unitNode) {
                        // Clamping with the current minimum as the upper bound keeps the smallest
                        // value found so far, with 0.2 as the floor.
                        minFadeDist = Mathf.Clamp (0.75f * (fadeSource.transform.position - unitNode.position).magnitude, 0.2f, minFadeDist);
                    }
                }

                if (_staticFadeSources.ContainsKey(unitController)) {
                    foreach (var fadeSourcePos in _staticFadeSources[unitController]) {
                        minFadeDist = Mathf.Clamp (0.5f * (fadeSourcePos - unitNode.position).magnitude, 0.2f, minFadeDist);
                    }
                }

                // Opacity is restored only when the unit was faded before and no source lowered
                // the value this frame.
                if (minFadeDist == 1f && _fadedUnits.Contains(unitController)) {
                    _fadedUnits.Remove (unitController);
                    unitController.SetUnitTransparency (1f, _unitDefault, _unitTransparent);
                }
                else if (minFadeDist < 1f) {
                    _fadedUnits.Add (unitController);
                    unitController.SetUnitTransparency (minFadeDist*2-1f, _unitDefault, _unitTransparent);
                }
            }
        }

        //EVENT HANDLER
        private void UnitManager_OnUnitAdded(object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs args) {
            Logger.Log ("Unit " + args.Unit + " added!", LogLevel.Log);

            Unit unit = args.Unit;
            _unitsToAdd.Enqueue(unit);
        }

        private void UnitManager_OnUnitChanged (object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitChangedEventArgs e) {
            Logger.Log ("Unit " + e.Unit + " changed!", LogLevel.Log);

            var controller = GetUnitControllerByUnit(e.Unit);
            // Called on team change, so the controller reapplies its colour.
            controller.UpdateUnitColor();
        }

        /// <summary>
        /// Render queue 2800 is set on the material of the first renderer found. Parenting to this
        /// transform is what makes the unit visible to GetUnitControllerByUnit and the per-frame
        /// loops.
        /// </summary>
        private void addGameObject(GameObject unitGo) {
            if (unitGo != null) {
                Renderer unitRend = unitGo.GetComponentInChildren<Renderer>();
                Material unitMat = unitRend.material;
                unitMat.renderQueue = 2800;
                unitGo.transform.parent = this.transform;
            }
        }

        /// <summary>
        /// Attaches and initialises the controller and the HUD. The HUD anchor is the last direct
        /// child named "HUD_Anchor", or null if there is none. A HUD prefab instance is placed
        /// under HUDParent with an identity transform and linked to the unit when it contains an
        /// AbstractIngameUnitUI.
        /// </summary>
        private void addControllers(GameObject unitGo, Unit unit) {

            VisualUnit template = GetVisualUnitByTypename (unit.Template.VisualTemplate);

            if (unitGo != null) {

                UnitController unitController = unitGo.AddComponent<UnitController>();
                unitController.Init(this, template, unit, UnitScale);

                UnitHUD unitHud = unitGo.AddComponent<UnitHUD>();
                unitHud.HUDTexture = HUDTexture;
                unitHud.setUnit(unit);
                unitHud.scale = HUDScale;

                unitHud.HUDAnchor = null;
                foreach (Transform t in unitGo.transform) {
                    if (t.name == "HUD_Anchor") {
                        unitHud.HUDAnchor = t;
                    }
                }

                GameObject hudRootGo = GameObject.Instantiate (UnitHUDPrefab) as GameObject;
                Transform hudRootTr = hudRootGo.transform;
                hudRootTr.parent = HUDParent;
                hudRootTr.localPosition = Vector3.zero;
                hudRootTr.localRotation = Quaternion.identity;
                hudRootTr.localScale = Vector3.one;
                AbstractIngameUnitUI ingameUnitUI = hudRootGo.GetComponentInChildren  <AbstractIngameUnitUI>();
                if (ingameUnitUI != null) {
                    ingameUnitUI.SetTarget(unitGo.transform);
                    ingameUnitUI.SetUnitManagerComponenent(this);
                    unitHud.SetIngameUnitUI(ingameUnitUI);
                }

            }
        }

        /// <summary>
        /// A team outside UnitColors gets the default Color, with all components zero.
        /// </summary>
        public Color GetDebugUnitColor(int team) {
            if (UnitColors.Length > team && team >= 0)
                return UnitColors[team];
            return new Color();
        }

        /// <summary>
        /// Team 0 and teams with no player are mid grey. Otherwise the player's colour channels are
        /// converted to floats.
        /// </summary>
        public Color GetUnitColor(int team) {
            if (team == 0)
                return new Color(0.5f, 0.5f, 0.5f);
            var player = Game.Processor.GetPlayer(team);
            if (player == null)
                return new Color(0.5f, 0.5f, 0.5f);
            var color = player.Color;
            return new Color((float)color.Red, (float)color.Green, (float)color.Blue);
        }



        private void Units_FocusOnUnit (object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {

            var camController = GameApp.Components.Find<ManualCamMovement>();

            if (e.Unit != null) {
                camController.CenterViewOn(_terrain.GetScenePositionOfField(e.Unit.Placement.Position));
            }
        }

        private void UnitManager_OnUnitRemoved(object sender, GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs e) {

            // When the hovered unit goes away, the selected unit's controller also loses its hover
            // target.
            if (_hoveredUnit == e.Unit) {
                _hoveredUnit = null;

                var ohterUC = GetUnitControllerByUnit(_selectedUnit);
                if (ohterUC != null) {
                    ohterUC.SetHoveredUnit(null);
                }
            }

            if (_selectedUnit == e.Unit)
                _selectedUnit = null;

            // The HUD is unlinked and the overlay rebuilt before the controller is destroyed.
            var uc = GetUnitControllerByUnit(e.Unit);

            if (uc != null) {
                var hud = uc.gameObject.GetComponent<UnitHUD>();
                hud.setUnit(null);
                unitOverlay.ShowUnitHighlights(Game.Units.GetUnits(), Game.MapObjects.GetMapObjects(), this, !unitHighlightActive);
                uc.Destroy();
            }
        }

        private void debugApplyColors() {
            foreach (Transform child in transform) {
                UnitController uc = child.GetComponent<UnitController>();
                if (uc != null) {
                    uc.SetUnitColor(GetDebugUnitColor(uc.GetUnit().Team));
                }
            }
        }

        /// <summary>
        /// Searches direct children in a linear scan and matches by reference. Returns null for a
        /// null unit or when no controller matches.
        /// </summary>
        public UnitController GetUnitControllerByUnit(Unit unit) {
            if (unit == null)
                return null;

            foreach (Transform child in transform) {
                UnitController uc = child.GetComponent<UnitController>();
                if (uc != null) {
                    Unit currUnit = uc.GetUnit();

                    if (currUnit == unit) {
                        return uc;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Visual units are keyed by their unitname; when names repeat, the later asset replaces
        /// the earlier one.
        /// </summary>
        void LoadVisualUnits() {
            VisualUnits = new Dictionary<string, VisualUnit>();

            UnityEngine.Object[] tempUnits = Resources.LoadAll("Units", typeof(VisualUnit));

            foreach (object o in tempUnits) {
                VisualUnit tmpUnit = (VisualUnit)o;
                VisualUnits[tmpUnit.unitname] = tmpUnit;
            }
        }

        /// <summary>
        /// Loads the table on first use. An unknown name in the editor creates, caches and saves a
        /// new empty VisualUnit asset under Resources/Units. Outside the editor it throws
        /// KeyNotFoundException.
        /// </summary>
        VisualUnit GetVisualUnitByTypename (string typeName) {
            if (VisualUnits == null)
                LoadVisualUnits();

            if (VisualUnits.ContainsKey(typeName))
                return VisualUnits[typeName];
            else {
                Debug.LogWarning("not found " + typeName);
                if(Application.isEditor){
                    Debug.LogWarning ("GetvisualUnitByTypename " + typeName);

                    VisualUnit newUnitData = ScriptableObject.CreateInstance<VisualUnit>();
                    newUnitData.unitname = typeName;
                    VisualUnits[typeName] = newUnitData;
                    // if we need to create it then we also want to write it to the file
                    // since we are running in Editor we can create and persist .asset files


                    GameApp.Editor.CreateAsset(newUnitData, "Assets/Resources/Units/"+typeName+".asset");
                    GameApp.Editor.SetDirty(newUnitData);
                    return newUnitData;
                }
                else
                    throw new KeyNotFoundException("unit type " + typeName + " unknown");
            }
        }

        /// <summary>
        /// The list takes a controller each time it is set dynamic; Remove takes out only one
        /// occurrence.
        /// </summary>
        internal void SetUnitDynamic(UnitController unitController, bool dynamic) {
            if (dynamic) {
                _fadeSources.Add(unitController);
            }
            else {
                _fadeSources.Remove(unitController);
            }
        }

        public event EventHandler<GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs> UnitSetBusy;
        public event EventHandler<GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs> UnitSetNotBusy;

        /// <summary>
        /// Events fire only on a change of state. Setting a unit busy twice raises UnitSetBusy
        /// once, and clearing a unit that is not busy raises nothing.
        /// </summary>
        internal void SetUnitBusy(UnitController unitController, bool busy) {
            if (_busyUnits == null) {
                _busyUnits = new HashSet<UnitController>();
            }
            if (busy && !_busyUnits.Contains(unitController)) {
                _busyUnits.Add(unitController);
                if (UnitSetBusy != null) {
                    UnitSetBusy (this, new GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs (unitController.GetUnit()));
                }
            }
            else if (!busy && _busyUnits.Contains(unitController)) {
                _busyUnits.Remove(unitController);
                if (UnitSetNotBusy != null) {
                    UnitSetNotBusy (this, new GalsaNia.BW.Game.Core.Units.UnitEventArgs.UnitEventArgs (unitController.GetUnit()));
                }
            }
        }

        public bool HasBusyUnits() {
            return _busyUnits != null && _busyUnits.Count > 0;
        }

        /// <summary>
        /// Yields from the live set lazily, so the set must not change while a caller is
        /// enumerating it.
        /// </summary>
        public IEnumerable<UnitController> BusyUnits {
            get {
                foreach (var unit in _busyUnits) {
                    yield return unit;
                }
            }
        }

        internal bool IsHexVisible(Hex hex) {
            return Game.Map.Visibility.CurrentLayer.IsVisible (hex);
        }

        internal void VisualizeDead(Unit unit, GameObject gameObject) {
            string animname = unit.Name + "@die";
            var animation = gameObject.animation;
            if (animation && animation[animname] ) {
                AnimationSoundPlayer sfx = gameObject.transform.parent.GetComponentInChildren<AnimationSoundPlayer>();
                if (sfx != null) {
                    sfx.transform.parent = gameObject.transform;
                    sfx.PlayAnimationSound(animation.GetClip(animname), false);
                }

                gameObject.transform.parent = this.CorpseNode;
                animation.Play(animname);

                if (gameObject.transform.Find("explosion")) {
                    gameObject.transform.Find("explosion").gameObject.SetActive(true);
                }

            }
            else {
                gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Removes the controller from the busy, faded and fade-source collections without raising
        /// UnitSetNotBusy.
        /// </summary>
        public void DestructionComplete(UnitController controller) {
            if (_busyUnits != null && _busyUnits.Contains (controller)) {
                _busyUnits.Remove (controller);
            }
            if (_fadedUnits != null && _fadedUnits.Contains(controller)) {
                _fadedUnits.Remove (controller);
            }
            if (_fadeSources != null && _fadeSources.Contains(controller)) {
                _fadeSources.Remove(controller);
            }
        }
    }
}
