/*
 * Optionally draws a frames-per-second label, controlled by the "Display FPS" setting and followed
 * live through its Changed event. The rate is counted from OnGUI calls.
 */
using System;
using UnityEngine;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Stats Component")]
    class StatsComponent : GameComponent
    {
        bool showFps = false;
        private float updateInterval = 0.5f;
        private float accum = 0;
        private float frames = 0;
        private int lastFps = 0;

        GalsaNia.BW.Game.Unity.DebugView.MemoryData _memoryData;

        /// <summary>
        /// Static registration, called from Starter.InitSettings before this component initializes.
        /// </summary>
        public static void InitSettings(SettingsManager settings)
        {
            settings.InitBool("Display FPS", "Graphics", false);
        }

        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
            {
                return false;
            }

            GameApp.Settings.InitBool("Display FPS", "Graphics", false).Changed += new EventHandler<ValueChangedEventArgs<bool>>(StatsComponent_Changed);
            this.showFps = GameApp.Settings.GetBool("Display FPS").Value;
            _memoryData = new DebugView.MemoryData();
            return true;
        }

        void StatsComponent_Changed(object sender, ValueChangedEventArgs<bool> e)
        {
            this.showFps = e.NewValue;
        }

        /// <summary>
        /// Averages over windows just longer than 0.5 s; for example, 31 calls in 0.52 s gives 59.
        /// Unity can call OnGUI several times per frame, so each call adds a frame and deltaTime.
        /// </summary>
        private void UpdateFPS()
        {
            accum += Time.deltaTime;
            ++frames;

            if (accum > this.updateInterval)
            {
                lastFps = (int)(frames / accum);
                accum = 0.0f;
                frames = 0.0f;
            }
        }

        public void OnGUI()
        {
            UpdateFPS();

            if (showFps)
            {
                GUI.Label(new Rect(10, 10, 60, 20), "FPS: " + lastFps);
            }
        }
    }
}
