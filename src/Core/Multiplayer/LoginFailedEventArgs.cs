using System;

namespace GalsaNia.BW.Game.Core.Multiplayer
{
    /// <summary>
    /// EventArgs containing information about the failed login.
    /// </summary>
    public class LoginFailedEventArgs : EventArgs
    {
        /// <summary>
        /// The meaning of each error code comes from the login side that raises this event.
        /// </summary>
        public readonly int ErrorCode;

        public LoginFailedEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
