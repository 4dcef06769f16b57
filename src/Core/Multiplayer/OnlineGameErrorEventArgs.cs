/*
 * Event arguments carrying one error message, set in the constructor and read-only afterwards.
 */
using System;

namespace GalsaNia.BW.Game.Core.Multiplayer
{
    public class OnlineGameErrorEventArgs : EventArgs
    {
        public readonly string ErrorMessage;

        public OnlineGameErrorEventArgs(string errormessage)
        {
            ErrorMessage = errormessage;
        }
    }
}
