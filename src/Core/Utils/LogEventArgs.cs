/*
 * Carries one log message and its level, as public fields, to subscribers of
 * Logger.LoggingMessage.
 */
using System;

namespace GalsaNia.BW.Game.Core.Utils
{
    public class LogEventArgs : EventArgs
    {
        public string message;
        public LogLevel level;

        public LogEventArgs(string message, LogLevel level)
        {
            this.message = message;
            this.level = level;
        }
    }
}
