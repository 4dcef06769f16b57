
/*
 * Holds the name and the parameter text of the window a scene starts with.
 */
namespace GalsaNia.BW.Game.Core
{
    public class SceneStartupInfo
    {
        #region Properties

        public string StartWindowName { get; set; }

        public string StartWindowParams { get; set; }

        #endregion
    }
}
