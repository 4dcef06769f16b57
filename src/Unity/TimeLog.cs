/*
 * Measures real time and frames since creation or the last Restart, and writes them to the Unity
 * log. Each Log or LogX call also restarts the measurement.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity
{
    public class TimeLog
    {
        float _time;
        int _frame;

        public TimeLog()
        {
            _time = Time.realtimeSinceStartup;
            _frame = Time.frameCount;
        }

        public void Restart()
        {
            _time = Time.realtimeSinceStartup;
            _frame = Time.frameCount;
        }

        public float DeltaTime { get { return Time.realtimeSinceStartup - _time; } }
        public int DeltaFrames { get { return Time.frameCount - _frame; } }

        public void Log(string msg)
        {
            // Converts seconds to milliseconds with two decimals; for example, 0.0125 s prints
            // 12.50ms.
            Debug.Log("[" + Time.frameCount + "] " + msg + " took " + (DeltaTime * 1000).ToString("0.00") + "ms");
            Restart();
        }

        public void LogX(string msg)
        {
            Debug.Log("[" + Time.frameCount + "] " + msg + " took " + (DeltaTime * 1000).ToString("0.00") + "ms and " + DeltaFrames + " frames.");
            Restart();
        }
    }
}
