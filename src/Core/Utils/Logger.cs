/*
 * Broadcasts log messages to the handlers subscribed to LoggingMessage; the Log methods only build
 * the text and level and raise the event.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.WebServices;
using System;

namespace GalsaNia.BW.Game.Core.Utils
{
    /**
     * backend for high level debugging output
     * */
    public static class Logger 
    {

        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check even when nothing has
        /// subscribed.
        /// </summary>
        private static EventHandler<LogEventArgs> _loggingMessage = delegate { };

        public static event EventHandler<LogEventArgs> LoggingMessage
        {
            add { _loggingMessage += value; }
            remove { _loggingMessage -= value; }
        }

        public static void Log(string message, LogLevel level = LogLevel.Log)
        {
            // When an application instance exists and runs in Release mode, Debug and Log messages
            // are dropped, while every other level still goes out.
            if (GameApplication.Instance != null
                && GameApplication.Instance.Mode == GameApplication.ApplicationMode.Release)
            {
                if (level == LogLevel.Debug || level == LogLevel.Log)
                {
                    return;
                }
            }

            _loggingMessage(null, new LogEventArgs(message, level));
        }


        internal static void Log(JsonRpcError error)
        {
            // Formats a JSON-RPC error as its message followed by one line per data value, then
            // logs it at Error level.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(error.message);
            if (error.data != null)
            {
                foreach (string key in error.data.Keys)
                {
                    sb.AppendLine(error.data[key].ToString());
                }
            }

            Log(sb.ToString(), LogLevel.Error);
        }
    }
}
