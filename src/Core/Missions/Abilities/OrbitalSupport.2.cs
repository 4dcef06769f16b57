using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
    /// <summary>
    /// Only one orbital request, drop or extraction, can be pending at a time; the flag is static,
    /// so it is shared across every mission and caller.
    /// </summary>
    public class OrbitalSupport
    {
        private static bool _awaitingCompletion = false;

        public static IOrbitalSupportVisualization Visualization;

        public static bool IsReady
        {
            get { return !_awaitingCompletion; }
        }

        /// <summary>
        /// Does nothing unless a request is pending, so a second completion call for the same
        /// request never spawns the squad twice.
        /// </summary>
        public static void CompleteOribtalSupport(OrbitalDropSquad supportSquad)
        {
            if (!_awaitingCompletion)
                return;

            supportSquad.Spawn();
            // Cleared after the spawn so that a new request made during Spawn is still refused.
            _awaitingCompletion = false;
        }

        /// <summary>
        /// requests orbital support. if the orbital support was requested,
        /// the return value isTRUE. if the mission is already waiting for
        /// an orbital support visualization, this value is FALSE.
        /// </summary>
        /// <returns></returns>
        public static bool RequestOrbitalSupport(OrbitalDropSquad supportSquad)
        {
            if (_awaitingCompletion)
                return false;

            // Set before the visualization is called, so a visualization that completes at once
            // still passes the pending check.
            _awaitingCompletion = true;
            if (Visualization != null)
                Visualization.DropSquad(supportSquad);
            else
                CompleteOribtalSupport(supportSquad);

            return true;
        }

        /// <summary>
        /// Same rules as RequestOrbitalSupport: returns false while any request is still pending.
        /// </summary>
        public static bool RequestOrbitalExtraction(OrbitalExtraction extraction)
        {
            if (_awaitingCompletion)
                return false;

            _awaitingCompletion = true;
            if (Visualization != null)
                Visualization.Extract(extraction);
            else
                CompleteOrbitalExtraction(extraction);
            return true;
        }

        public static void CompleteOrbitalExtraction(OrbitalExtraction extraction)
        {
            if (!_awaitingCompletion)
                return;

            extraction.Extract();
            _awaitingCompletion = false;
        }
    }
}
