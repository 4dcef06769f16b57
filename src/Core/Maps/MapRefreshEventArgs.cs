/*
 * Event data that pairs a map classification with the sequence of map descriptors refreshed under
 * it.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Maps
{
    public class MapRefreshEventArgs : EventArgs
    {
        public MapClassification Classification;
        public IEnumerable<MapDescriptor> Maps;

        public MapRefreshEventArgs(MapClassification classification, IEnumerable<MapDescriptor> maps)
        {
            Classification = classification;
            Maps = maps;
        }
    }
}
