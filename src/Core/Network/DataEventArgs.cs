/*
 * Event arguments that carry a single string payload in Data, assigned after construction.
 */
using System;


namespace GalsaNia.BW.Game.Core.Network
{
    class DataEventArgs : EventArgs
    {
        public string Data { get; set; }

        public DataEventArgs()
        {
        }
    }
}
