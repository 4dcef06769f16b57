/*
 * Names the keyboard-shortcut settings and registers their default keys. Each constant's string is
 * the setting name. InitSettings passes that name to SettingsManager.InitEnum under the "Controls"
 * category, with a Unity KeyCode as its default. Code that reads a binding must use the same
 * constant, because the string is the key it is looked up by.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Unity.Components
{
    public class HotKeyMap
    {
        /// <summary>
        /// The two choices are left button only, or left and right buttons.
        /// </summary>
        public enum InputScheme
        {
            LeftButtonOnly,
            LeftAndRight
        }

        // Engine keys
        public const string TOGGLE_GRID                     = "toggleGrid";
        /// <summary>
        /// Changing one of these strings changes the setting name it is registered and read under.
        /// </summary>
        public const string SHOW_UNIT_HIGHLIGHTS            = "showUnitHighlights";
        public const string TOGGLE_TACTICAL_VIEW            = "toggleTacticalView";
        public const string SHOW_UNIT_RANGES                = "showUnitRanges";
        public const string SELECT_NEXT_UNIT                = "selectNextUnit";
        public const string CREATE_QUICK_SAVE               = "createQuickSave";
        public const string LOAD_QUICK_SAVE                 = "loadQuickSave";
        public const string DEPLOY_SUPPORT                  = "deploySupport";
        public const string TOGGLE_GODMODE                  = "toggleGodmode";
        public const string TOGGLE_UNIT_SLEEPING            = "toggleUnitSleeping";
        public const string CAMERA_UP                       = "cameraUp";
        public const string CAMERA_DOWN                     = "cameraDown";
        public const string CAMERA_LEFT                     = "cameraLeft";
        public const string CAMERA_RIGHT                    = "cameraRight";

        /// <summary>
        /// Must run before any of these bindings are read from settings. For example, selecting the
        /// next unit defaults to Tab, and quick save and quick load default to F5 and F6.
        /// </summary>
        public static void InitSettings(Core.Game.SettingsManager settings)
        {
            settings.InitEnum(TOGGLE_GRID,                  "Controls",  KeyCode.G);
            settings.InitEnum(SHOW_UNIT_HIGHLIGHTS,         "Controls",  KeyCode.Space);
            settings.InitEnum(TOGGLE_TACTICAL_VIEW,         "Controls",  KeyCode.M);
            settings.InitEnum(SHOW_UNIT_RANGES,             "Controls",  KeyCode.LeftAlt);
            settings.InitEnum(SELECT_NEXT_UNIT,             "Controls",  KeyCode.Tab);
            settings.InitEnum(CREATE_QUICK_SAVE,            "Controls",  KeyCode.F5);
            settings.InitEnum(LOAD_QUICK_SAVE,              "Controls",  KeyCode.F6);
            settings.InitEnum(DEPLOY_SUPPORT,               "Controls",  KeyCode.H);
            settings.InitEnum(TOGGLE_UNIT_SLEEPING,         "Controls",  KeyCode.S);
            settings.InitEnum(CAMERA_UP,                    "Controls",  KeyCode.UpArrow);
            settings.InitEnum(CAMERA_DOWN,                  "Controls",  KeyCode.DownArrow);
            settings.InitEnum(CAMERA_LEFT,                  "Controls",  KeyCode.LeftArrow);
            settings.InitEnum(CAMERA_RIGHT,                 "Controls",  KeyCode.RightArrow);
        }
    }
}
