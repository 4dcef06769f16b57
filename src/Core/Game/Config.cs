/*
 * Builds per-user storage paths from the application name. One path sits under the personal
 * folder; the local data path's base folder and name casing depend on the platform.
 */
using System;
using System.IO;

namespace GalsaNia.BW.Game.Core.Game
{
    public class Config
    {
        /// <summary>
        /// Gets the name of this application
        /// </summary>
        public static String AppName
        {
            get { return "BattleWorldsKronos"; }
        }
        public string UserDataPath
        {
            get
            {
                return Path.Combine(
                                Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                                AppName);
            }
        }
        public string AppLocalDataPath
        {
            get
            {
                // On Unix the application data folder is used with the lower-cased name; other
                // platforms use the local application data folder and the name as is.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return Path.Combine(
                                Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                                AppName.ToLower());
                }
                else
                {
                    return Path.Combine(
                                Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                                AppName);
                }

            }
        }


    }
}
