/*
 * Provides two screenshot paths. Pressing F12 saves a full-screen capture next to the data folder.
 * CaptureSatelite queues a grid of tilted orthographic camera positions over the map; LateUpdate
 * then renders one position per frame into an offscreen texture and writes it as a numbered PNG.
 * CaptureSatelite creates the camera, render texture and queue on first use, and LateUpdate does
 * nothing until the queue has entries. The map extent comes from the terrain render component's
 * ground map.
 */
using UnityEngine;
using System;
using GalsaNia.BW.Game.Core;
using System.IO;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Screenshot Camera")]
    public class ScreenshotComponent : MonoBehaviour
    {
        public GameObject unitHUD;
        public GameObject ingameHUD;
        public Camera camera;
        public int startIndex = 0;
        public int resWidth = 1024;
        public int resHeight = 1024;
        public int maxCount = 10;


        private GameObject go;
        private Camera cam;
        /// <summary>
        /// World units covered by one shot's width and height. phi is the camera tilt in degrees.
        /// </summary>
        private int hexPerScreen = 50;
        private int phi = 50;
        private float yScale;
        private float yOffset;
        private RenderTexture targetTexture;
        private Texture2D screenShot;
        private int width;
        private int height;
        private String filetag;
        private int cnt = 0;
        private Queue<Vector3> camPositions;
        private String basefilename;

        public void Update()
        {
            if (Input.GetKeyUp(KeyCode.F12))
            {
                Application.CaptureScreenshot(getFileName());
            }
        }
        public void LateUpdate()
        {
            if (camPositions != null && camPositions.Count > 0)
            {
                // Only one queued position is used per frame, so a batch of N shots takes N
                // frames.
                go.transform.localPosition = camPositions.Dequeue();
                cam.targetTexture = targetTexture;

                cam.Render();

                RenderTexture.active = targetTexture;
                // ReadPixels copies from the active render texture, so the target is made active
                // first. The camera and active texture are reset afterwards.
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                cam.targetTexture = null;
                RenderTexture.active = null;
                byte[] bytes = screenShot.EncodeToPNG();
                // cnt starts at startIndex, so each file number matches its grid cell index.
                string filename = basefilename + "screenshot_" + filetag + "_" + cnt + ".png";

                File.WriteAllBytes(filename, bytes);
                cnt++;

            }
        }

        public Rect GetWorldBounds()
        {
            TerrainRenderComponent c = (TerrainRenderComponent)GameObject.FindObjectOfType(typeof(TerrainRenderComponent));


            HexFieldMap m = c.Game.Map.Grounds;
            // The map spans hex (0,0) to hex (Width-1, Height-1). Its height uses the z difference
            // because the map lies in the xz plane.
            Vector3 min = Terrain.HexGrid.HexToWorldPos(new Hex(0, 0));
            Vector3 max = Terrain.HexGrid.HexToWorldPos(new Hex(m.Width - 1, m.Height - 1));

            return
                new Rect(
                    min.x,
                    min.y,
                    Mathf.Abs(max.x - min.x),
                    Mathf.Abs(max.z - min.z));
        }

        private void CaptureSatelite()
        {
            Rect bounds = GetWorldBounds();

            if (go == null)
            {
                go = new GameObject();
                cam = go.AddComponent<Camera>();
                cam.tag = null;
                // A camera tilted by phi sees ground stretched by 1/sin(phi). For phi 50, sin is
                // about 0.766, so yScale is about 1.305 and the row step is about 65.3 units.
                yScale = 1.0f / Mathf.Sin(phi / 360.0f * 2 * Mathf.PI);
                yOffset = hexPerScreen * yScale;
                filetag = DateTime.Now.Ticks.ToString();
                Debug.Log("YOffset " + yOffset);

                go.transform.localRotation = Quaternion.Euler(new Vector3((float)phi, 0.0f, 0.0f));
                cam.cullingMask = camera.cullingMask;
                cam.orthographic = true;
                // The orthographic size is half the view height, so 25 gives a 50-unit-tall view.
                cam.orthographicSize = hexPerScreen / 2;
                cam.nearClipPlane = 0.3f;
                cam.farClipPlane = 1000.0f;
                targetTexture = new RenderTexture(resWidth, resHeight, 24);
                targetTexture.Create();
                screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                width = (int)bounds.width;
                height = (int)bounds.height;
                camPositions = new Queue<Vector3>();
            }

            int ind = 0;
            cnt = startIndex;
            // Rows step by yOffset along -z and columns step by hexPerScreen along x, each
            // starting half a step in. For example, a width of 120 gives columns at x = 25 and 75.
            for (float y = (yOffset + hexPerScreen) / 2.0f; y < height * yScale; y += yOffset)
            {
                for (int x = hexPerScreen / 2; x < width; x += hexPerScreen)
                {
                    // ind numbers every grid cell in row order, and only cells startIndex through
                    // startIndex+maxCount-1 are queued. For example, startIndex 10 and maxCount 10
                    // queue cells 10 to 19.
                    if (ind >= startIndex && ind < (startIndex + maxCount))
                    {
                        camPositions.Enqueue(
                            new Vector3((float)x,
                                        (float)hexPerScreen,
                                        -y));
                    }
                    ind++;
                }
            }
        }

        private string getFileName()
        {
            String filetag = DateTime.Now.Ticks.ToString();
            // Tick counts keep names distinct between captures. The file goes in the parent of
            // Application.dataPath.
            return Path.Combine(Directory.GetParent(Application.dataPath).FullName, "screenshot_" + filetag + ".png");
        }

    }
}
