/*
 * Applies graphics options from the game's settings store to the screen, Unity quality settings, a
 * main light and camera effects. InitializeComponent registers each option with a default and
 * subscribes a handler to it, then PullSettings applies the stored values once. After that, each
 * Changed event applies its single option directly. Screen size and fullscreen live in three
 * fields shared by the resolution and fullscreen handlers, so each handler reapplies the other's
 * last value. Resolutions travel as strings of the form width x height @ refresh, built by
 * AsString and read back by ParseResolution.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    internal static class ResolutionExtension
    {
        /// <summary>
        /// Formats a mode such as 1920x1080@60Hz. ParseResolution and the prefix lookups below
        /// depend on this exact layout.
        /// </summary>
        public static string AsString(this Resolution r)
        {
            return r.width + "x" + r.height + "@" + r.refreshRate + "Hz";
        }
    }

    /// <summary>
    /// Render settings.
    /// </summary>
    [AddComponentMenu("GalsaNia/Battleworlds/Rendering/Settings")]
    internal class RenderSettingsComponent : GameComponent
    {
        /// <summary>
        /// Each value equals the MSAA sample count, so casting it to int gives the number
        /// QualitySettings.antiAliasing expects. None gives 0, which turns antialiasing off.
        /// </summary>
        public enum AntiAliasing
        {
            None = 0, MSAAx2 = 2, MSAAx4 = 4, MSAAx8 = 8
        }

        public GameObject mainLight;
        public Camera mainCamera;
		public static IEnumerable<string> Resolutions
		{
			get
			{
				// Keeps only modes at least 1024 wide and 720 high. The same size can appear
				// several times with different refresh rates.
				return Screen.resolutions.Where(r=>r.height>=720 && r.width>=1024)
					.Select(r => r.AsString());
			}
		}

        /// <summary>
        /// Holds the last applied size, shared by PullSettings and both resolution handlers.
        /// ParseResolution sets both to 0 when the string lacks 'x' or '@'.
        /// </summary>
        private int _width;
        private int _height;
        /// <summary>
        /// Stays false unless a stored resolution exists at startup or the fullscreen option
        /// changes.
        /// </summary>
        private bool _fullscreen;

        public override void UpdateComponent(float dt)
        {
			base.UpdateComponent(dt);
        }

		/// <summary>
		/// Registers graphics entries and their defaults on a given settings manager, without
		/// subscribing any handlers.
		/// </summary>
		public static void InitSettings(SettingsManager settings)
		{
			var resolutions = Resolutions.ToList();
			// Matches on the width x height prefix, so any refresh rate of the current size
			// counts. List.Find yields null when the current size is not in the filtered list.
			var currentResolution = resolutions.Find(r => r.StartsWith(Screen.width + "x" + Screen.height + "@"));
			settings.InitList("ScreenResolution", "Graphics", resolutions, currentResolution);
			settings.InitBool("Fullscreen", "Graphics", false);
			settings.InitBool("VSync", "Graphics", false);
			settings.InitEnum<AntiAliasing>("Anti-Aliasing", "Graphics", AntiAliasing.None);
			settings.InitEnum<LightShadows>("Shadow Quality", "Graphics", LightShadows.Soft);
			settings.InitEnum<AnisotropicFiltering>("Texture Filtering", "Graphics", QualitySettings.anisotropicFiltering);
			settings.InitBool("AmbientOcclusion", "Graphics", true);
		}

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
                return false;

            var resolutions = Resolutions.ToList();
            var currentResolution = resolutions.Find(r => r.StartsWith(Screen.width + "x" + Screen.height + "@"));
            GameApp.Settings.InitList("ScreenResolution", "Graphics", resolutions, currentResolution).Changed += ScreenResolutionChanged;
			GameApp.Settings.InitBool("Fullscreen", "Graphics", false).Changed += FullScreenChanged;
			GameApp.Settings.InitBool("VSync", "Graphics", false).Changed += VSyncChanged;
			GameApp.Settings.InitEnum<AntiAliasing>("Anti-Aliasing", "Graphics", AntiAliasing.None).Changed += AAChanged;
			GameApp.Settings.InitEnum<LightShadows>("Shadow Quality", "Graphics", LightShadows.Soft).Changed += ShadowsChanged;
			GameApp.Settings.InitEnum<AnisotropicFiltering>("Texture Filtering", "Graphics", QualitySettings.anisotropicFiltering).Changed += TextureFilteringChanged;
			GameApp.Settings.InitBool("AmbientOcclusion", "Graphics", true).Changed += AmbientOcclusionChanged;

			GameApp.Settings.InitBool("Bloom", "Graphics", true).Changed += BloomChanged;

            PullSettings();
            return true;
        }
        
        /// <summary>
        /// Deinitializes the component.
        /// </summary>
        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();

            // Each handler is detached under the same key it was registered with in
            // InitializeComponent. Any other key would look up a different entry and leave the
            // handler attached.
            GameApp.Settings.GetList("ScreenResolution").Changed -= ScreenResolutionChanged;
			GameApp.Settings.GetBool("Fullscreen").Changed -= FullScreenChanged;
			GameApp.Settings.GetBool("VSync").Changed -= VSyncChanged;
			GameApp.Settings.GetEnum<AntiAliasing>("Anti-Aliasing").Changed -= AAChanged;
			GameApp.Settings.GetEnum<LightShadows>("Shadow Quality").Changed -= ShadowsChanged;
			GameApp.Settings.GetEnum<AnisotropicFiltering>("Texture Filtering").Changed -= TextureFilteringChanged;
			GameApp.Settings.GetBool("AmbientOcclusion").Changed -= AmbientOcclusionChanged;
			GameApp.Settings.GetBool("Bloom").Changed -= BloomChanged;
        }
        
		/// <summary>
		/// Applies every stored value once after registration, because the Changed handlers only
		/// react to later edits.
		/// </summary>
		private void PullSettings()
		{
			// The resolution is applied only when the settings file holds one.
			_width = Screen.width;
			_height = Screen.height;
			if (GameApp.Settings.HasStoredValue("ScreenResolution"))
			{
				// Overwrites the screen size read just above. For example, 1280x720@60Hz yields
				// 1280 and 720.
				ParseResolution(GameApp.Settings.GetList("ScreenResolution").Value, out _width, out _height);
				_fullscreen = GameApp.Settings.GetBool("Fullscreen").Value;
				Debug.Log("Loading RenderSettings..."+_width+"x"+_height+" Fullscreen:"+_fullscreen);
				Screen.SetResolution(_width, _height, _fullscreen);
			}
			// A vSyncCount of 1 waits for each vertical blank, and 0 disables vsync.
			QualitySettings.vSyncCount = GameApp.Settings.GetBool("VSync").Value ? 1 : 0;
			QualitySettings.antiAliasing = (int)GameApp.Settings.GetEnum<AntiAliasing>("Anti-Aliasing").Value;
			QualitySettings.anisotropicFiltering = GameApp.Settings.GetEnum<AnisotropicFiltering>("Texture Filtering").Value;
			// The shadow setting is skipped when no main light is assigned.
			if (mainLight != null) mainLight.light.shadows = GameApp.Settings.GetEnum<LightShadows>("Shadow Quality").Value;

			if (mainCamera != null)
			{
				// apply the post-processing effect settings to the camera
				var aoEffect = mainCamera.GetComponent("SSAOEffect") as MonoBehaviour;
				// Effects are looked up by component type name and left alone when the camera has
				// no such component.
				if(aoEffect != null) aoEffect.enabled = GameApp.Settings.GetBool("AmbientOcclusion").Value;

				var bloomEffect = mainCamera.GetComponent("BloomAndLensFlares") as Behaviour;
				if(bloomEffect != null) bloomEffect.enabled = GameApp.Settings.GetBool("Bloom").Value;
			}
		}

		private void TextureFilteringChanged(object sender, ValueChangedEventArgs<AnisotropicFiltering> e)
		{
			QualitySettings.anisotropicFiltering = e.NewValue;
		}

		private void AmbientOcclusionChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// get ambient occlusion-effect from camera and apply changes...
			if (mainCamera != null)
			{
				Debug.Log("==>> Ambient Occlusion: "+e.NewValue);
				var aoEffect = mainCamera.GetComponent("SSAOEffect") as MonoBehaviour;
				if(aoEffect != null) aoEffect.enabled = e.NewValue;
			}
		}

		private void BloomChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// get bloom-effect from camera and apply changes...
			if (mainCamera != null)
			{
				Debug.Log("==>> Ambient Occlusion: "+e.NewValue);
				var bloom = mainCamera.GetComponent("BloomAndLensFlares") as Behaviour;
				if(bloom != null) bloom.enabled = e.NewValue;
			}
		}

		private void VSyncChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			QualitySettings.vSyncCount = e.NewValue ? 1 : 0;
		}

		private void AAChanged(object sender, ValueChangedEventArgs<AntiAliasing> e)
		{
			QualitySettings.antiAliasing = (int)e.NewValue;
		}

		private void ShadowsChanged(object sender, ValueChangedEventArgs<LightShadows> e)
		{
			if (mainLight != null) mainLight.light.shadows = e.NewValue;
		}

		/// <summary>
		/// Reapplies the last parsed size, or the screen size read at startup.
		/// </summary>
		private void FullScreenChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			_fullscreen = e.NewValue;
			Debug.Log("Setting Resolution..." + _width + "x" + _height + " Fullscreen:" + _fullscreen);
			Screen.SetResolution(_width, _height, _fullscreen);
		}

		private void ScreenResolutionChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Debug.Log(e.OldValue + " -> " + e.NewValue);
			// Only the size comes from the new string; the current fullscreen flag is kept.
			ParseResolution(e.NewValue, out _width, out _height);
			Debug.Log("Setting Resolution..." + _width + "x" + _height + " Fullscreen:" + _fullscreen);
			Screen.SetResolution(_width, _height, _fullscreen);
		}

		private void ParseResolution(string resolution, out int width, out int height)
		{
			var xIndex = resolution.IndexOf('x');
			var aIndex = resolution.IndexOf('@');
			// Both indices must be above 0, so a string with no digits before 'x', or with no '@',
			// yields 0 by 0. That size is then passed on to Screen.SetResolution.
			if(xIndex > 0 && aIndex > 0)
			{
				width = int.Parse(resolution.Substring(0, xIndex));
				// For 1280x720@60Hz, xIndex is 4 and aIndex is 8, so the height is the 3
				// characters from index 5, "720".
				height = int.Parse(resolution.Substring(xIndex+1, aIndex-xIndex-1));
			}
			else 
			{
				width = 0;
				height = 0;
			}
		}
    }
}
