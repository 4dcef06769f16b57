using System;

namespace GalsaNia.BW.Game.Core.Maps
{
    /// <summary>
    /// Holds a callback until map data for the Guid is assigned; the caller keeps polling update.
    /// </summary>
    public class MapDataRequest
    {
        /// <summary>
        /// A delegate of what to do when a map gets loaded.
        /// </summary>
        /// <param name="mapData">The loaded map data.</param>
        public delegate void MapDataLoadedDelegate(MapData mapData);
        private MapDataLoadedDelegate OnLoaded;

        /// <summary>
        /// The Guid of the loaded map.
        /// </summary>
        public Guid Guid { get; private set; }
        /// <summary>
        /// The loaded map data.
        /// </summary>
        public MapData Data { get; set; }

		public MapDataRequest(Guid guid, MapDataLoadedDelegate onLoaded)
        {
            OnLoaded = onLoaded;
            Guid = guid;
        }

        /// <summary>
        /// If the map data is set, execute the load function and return true.
        /// </summary>
        /// <returns>Whether the map data is set or not.</returns>
        public bool update()
        {
            if (Data != null)
            {
                // Runs the callback on every call once Data is set, so callers should drop the
                // request after true.
                OnLoaded(Data);
                return true;
            }
            return false;
        }
	}
}
