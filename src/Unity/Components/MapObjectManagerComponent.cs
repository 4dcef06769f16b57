/*
 * Shows map objects in the scene as child GameObjects of this component and keeps them matched to
 * the game's map objects and visibility. InitializeComponent finds the terrain renderer and unit
 * manager, subscribes to add, remove and visibility events, and loads templates by name. Each
 * added map object gets a visual from CreateVisualMapObject, which is stored with it in
 * _mapObjectInstances so the remove event can destroy the right GameObject. Visibility changes
 * switch each child on or off according to whether its hex is discovered. DeinitializeComponent
 * removes the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Unity.Terrain;
using System;
using MapObject = GalsaNia.BW.Game.Core.MapObjects.MapObject;
using MapObjectTemplate = GalsaNia.BW.Game.Unity.ScriptableObjects.MapObjectTemplate;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/MapObject Manager")]
    public class MapObjectManagerComponent : GameComponent
    {
        /// <summary>
        /// When set, CheckVisibilities shows every child whether or not its hex is discovered.
        /// </summary>
        public bool showAll;
        /// <summary>
        /// Model used for a wreck the unit manager cannot create, and for templates created on
        /// demand in the editor.
        /// </summary>
        public GameObject DummyPrefab;
        /// <summary>
        /// Vertical grid texture scale, sqrt(3)/3 or about 0.577, used with a horizontal scale of
        /// 1/3 in CreateVisualMapObject.
        /// </summary>
        private static float HEX_HEIGHT = Mathf.Sqrt(3) * (1 / 3f);
        private static Color HEX_GRID_COLOR = new Color(0.549019635f, 0.5686275f, 0.5882353f);

        /// <summary>
        /// Templates keyed by MapObjectTemplate.Name, filled by LoadTemplates; map objects that are
        /// not wrecks are looked up here by name.
        /// </summary>
        private Dictionary<string, MapObjectTemplate> _templates;

        private List<MapObjectInstance> _mapObjectInstances;
        
        private TerrainRenderComponent _terrainRenderer;

        private UnitManagerComponent _unitManagerComponent;


        /// <summary>
        /// Returns false before subscribing to anything if either required component is missing, so
        /// in that case no handlers are attached.
        /// </summary>
        public override bool InitializeComponent()
        {
            _terrainRenderer = GameApp.Components.Find<TerrainRenderComponent>();
            if (_terrainRenderer == null)
            {
                return false;
            }

            _unitManagerComponent = GameApp.Components.Find<UnitManagerComponent>();
            if (_unitManagerComponent == null)
            {
                return false;
            }

            Game.Map.Visibility.CurrentVisiblityChanged += Visibility_OnVisiblityChanged;

            Game.MapObjects.OnMapObjectAdded += MapObjectManager_OnMapObjectAdded;
            Game.MapObjects.OnMapObjectRemoved += MapObjectManager_OnMapObjectRemoved;

            LoadTemplates();

            _mapObjectInstances = new List<MapObjectInstance>();

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            _terrainRenderer = null;
            _unitManagerComponent = null;

            Game.Map.Visibility.CurrentVisiblityChanged -= Visibility_OnVisiblityChanged;

            Game.MapObjects.OnMapObjectAdded -= MapObjectManager_OnMapObjectAdded;
            Game.MapObjects.OnMapObjectRemoved -= MapObjectManager_OnMapObjectRemoved;

            _templates = null;
        }

        private void MapObjectManager_OnMapObjectRemoved(object sender, MapObjectEventArgs e)
        {
            // Matches on the MapObject stored with each instance; removal events for objects that
            // have no instance are ignored.
            MapObjectInstance mapObjectInstance = _mapObjectInstances.FirstOrDefault(ins => ins.MapObject == e.MapObject);
            if (mapObjectInstance != null)
            {
                Destroy(mapObjectInstance.GameObject);
                _mapObjectInstances.Remove(mapObjectInstance);
            }
        }

        private void MapObjectManager_OnMapObjectAdded(object sender, MapObjectEventArgs e)
        {
            // If this controller is not null, it sets the object's rotation in
            // CreateVisualMapObject; a null controller falls back to the map object's Direction.
            UnitController guideUnitController = _unitManagerComponent.GetUnitControllerByUnit(e.MapObject.GuideUnit);

            GameObject go = CreateVisualMapObject(e.MapObject, guideUnitController);

            _mapObjectInstances.Add(new MapObjectInstance { MapObject = e.MapObject, GameObject = go });
        }


        public GameObject CreateVisualMapObject(MapObject mapObject, UnitController guideUnitController = null)
        {
            string tagName = "";
            GameObject re = null;

            // Wreck names carry the unit type after the prefix, so "_wreck_Tank" asks for the
            // wreck of "Tank"; Replace removes every occurrence of the prefix, not only the
            // leading one.
            if (mapObject.Name.StartsWith("_wreck_"))
            {
                // Wreck object:
                string unitTypename = mapObject.Name.Replace("_wreck_", "");

                re = _unitManagerComponent.CreateWreck(unitTypename);
                if (re == null)
                {
                    Core.Utils.Logger.Log("Wreck for unit " + unitTypename + " is missing", Core.Utils.LogLevel.Warning);
                    // Only this child is deactivated, so it stays hidden even when
                    // CheckVisibilities later switches its parent on.
                    re = Instantiate(DummyPrefab.gameObject) as GameObject;
                    re.SetActive(false);
                }
                else
                {
                    // Rotate 90 degree so that we'll see the belly of the wreck: 
                    re.transform.RotateAround(Vector3.left, 90f * Mathf.Deg2Rad);

                    re.SetActive(true);
                }
                tagName = "Wreck";
            }
            else
            {
                // Outside the editor this throws KeyNotFoundException when the name has no
                // template.
                MapObjectTemplate mapObjectTemplate = GetMapObjectTemplateByTypename(mapObject.Name);
                re = Instantiate(mapObjectTemplate.GameObject) as GameObject;
                tagName = mapObjectTemplate.Name;
            }

            // All mapObjects share the same grid texture mapping.
            if (re.renderer != null)
            {
                if (re.renderer.sharedMaterial != null)
                {
                    re.renderer.sharedMaterial.SetTextureOffset("_GridTex", new Vector2(-0.005f, -0.035f));
                    re.renderer.sharedMaterial.SetTextureScale("_GridTex", new Vector2(1 / 3f, HEX_HEIGHT));
                }
                else
                {
                    Debug.LogWarning("Can't set grid texture parameters on " + re.name + ", sharedMaterial seems to be null.");
                }
            }

            // The model goes under a new parent named after the tag, and that parent goes under
            // this component; CheckVisibilities walks these parents, and the rotations below turn
            // the parent, not the model.
            var par = new GameObject(tagName);
            re.transform.parent = par.transform;
            par.transform.parent = transform;

            Vector3 position = _unitManagerComponent.GetScenePositionOfField(mapObject.Position);
            par.transform.localPosition = position;

            // normalize
            par.transform.RotateAround(Vector3.left, -Mathf.PI / 2f);

            // MapObject hasn't got an individual rotation => rotate by 60 degrees

            if (guideUnitController == null)
            {
                // This RotateAround overload takes radians, and each Direction step is PI/3, so a
                // Direction of 2 turns the object 120 degrees about the Y axis.
                par.transform.RotateAround(Vector3.up, (int)mapObject.Direction * Mathf.PI / 3f);
            }
            else
            {
                // Unit has an extra rotation since its model is rotated globally around the Y-axis by -90 degrees, so lets rotation our object(s) here to match that
                par.transform.RotateAround(Vector3.up, guideUnitController.transform.eulerAngles.y * Mathf.PI / 180f);
            }

            // Every Animator under the parent is switched off, so the models keep their default
            // pose.
            Animator[] animators = par.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                // Disable the Animator. We don't want APPARENT random stuff to appear.
                animator.enabled = false;
            }


            return par;
        }

        /// <summary>
        /// In the editor, a missing name gets a new template that uses DummyPrefab; it is cached
        /// and saved as an asset under Assets/Resources/Mapobjects so later lookups find it.
        /// Outside the editor the lookup throws instead.
        /// </summary>
        private MapObjectTemplate GetMapObjectTemplateByTypename(string typeName)
        {
            if (_templates.ContainsKey(typeName))
                return _templates[typeName];
            Debug.LogWarning("MapObjectTemplate " + typeName + " not found.");

            if (UnityEngine.Application.isEditor)
            {

                Debug.LogWarning("GetMapObjectTemplateByTypename " + typeName);

                // create new template
                MapObjectTemplate unitInfo = ScriptableObject.CreateInstance<MapObjectTemplate>();
                unitInfo.Name = typeName;
                unitInfo.GameObject = DummyPrefab;
                _templates[typeName] = unitInfo;

                // fill it
                string filename = "Assets/Resources/Mapobjects/MapObject_" + typeName + ".asset";
                GameApp.Editor.CreateAsset(unitInfo, filename);
                GameApp.Editor.SetDirty(unitInfo);

                return unitInfo;
            }

            throw new KeyNotFoundException("unit type " + typeName + " unknown");
        }

        private void LoadTemplates()
        {
            _templates = new Dictionary<string, MapObjectTemplate>();
            // Loads every MapObjectTemplate in a Resources folder named MapObjects; if two share a
            // Name, the one loaded last wins.
            var objects = Resources.LoadAll("MapObjects", typeof(MapObjectTemplate));
            foreach (var o in objects)
            {
                var unitInfo = (MapObjectTemplate)o;
                _templates[unitInfo.Name] = unitInfo;
            }
        }

        private void Visibility_OnVisiblityChanged(object sender, EventArgs e)
        {
            CheckVisibilities();
        }

        private void CheckVisibilities()
        {
            // Checks run in order: showAll shows every child, no current layer hides every child,
            // and otherwise each child's world position is mapped to a hex and shown only if that
            // hex is discovered.
            bool noLayer = Game.Map.Visibility.CurrentLayer == null;
            foreach (Transform child in transform)
            {
                if (showAll)
                {
                    child.gameObject.SetActive(true);
                }
                else if (noLayer)
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    Core.Hex hex = HexGrid.WorldToHex(child.transform.position, HexEdge);
                    child.gameObject.SetActive(Game.Map.Visibility.CurrentLayer.IsDiscovered(hex));
                }
            }
        }

        /// <summary>
        /// Pairs a map object with the parent GameObject made for it, so removal can find what to
        /// destroy.
        /// </summary>
        class MapObjectInstance
        {
            public MapObject MapObject;
            public GameObject GameObject;
        }
    }
}
