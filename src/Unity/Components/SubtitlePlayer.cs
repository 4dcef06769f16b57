/*
 * Reads subtitle rows of begin time, end time and id from semicolon-separated text. As the
 * playback time is set or advanced, it picks the id whose time span covers that time. Load appends
 * entries and resets the time, while Unload clears the entries without resetting the time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// SubtitlePlayer loads and plays subtitles for video cutscene.
    /// </summary>
    public class SubtitlePlayer
    {
        struct Entry
        {
            public readonly float begin;
            public readonly float end;
            public readonly string id;

            public Entry(float begin, float end, string id)
            {
                this.begin = begin;
                this.end = end;
                this.id = id;
            }

            /// <summary>
            /// Both ends are inclusive.
            /// </summary>
            public bool Contains(float time)
            {
                if (begin <= time && time <= end)
                    return true;
                return false;
            }
        }

        public float Time { get; private set; }

        public string Current { get; private set; }

        private readonly List<Entry> _entries = new List<Entry>();

        public void Load(TextReader source)
        {
            Debug.Log("Loading " + source);
            // There is no header row. Rows with fewer than three fields are skipped silently, and
            // times are parsed with the current culture's number format.
            var cvs = new CsvReader(source, false, ';');
            foreach (var values in cvs)
            {
                if (values.Length >= 3)
                {
                    float begin;
                    float end;
                    if (float.TryParse(values[0], out begin) &&
                        float.TryParse(values[1], out end))
                    {
                        _entries.Add(new Entry(begin, end, values[2]));
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("!!! could not parse entry {1}", values));
                    }
                }
            }

            Current = null;
            Time = 0;
        }

        public void Unload()
        {
            Current = null;
            _entries.Clear();
        }

        public void SetTime(float time)
        {
            Time = time;
            UpdateCurrent();
        }

        public void AddTime(float deltaTime)
        {
            Time += deltaTime;
            UpdateCurrent();
        }

        private void UpdateCurrent()
        {
            // Every entry is checked, so where spans overlap the later entry in file order wins.
            // Bounds are inclusive: with (0, 2, "a") and (2, 4, "b"), a time of 2 gives "b". The
            // result is null when no span covers the time.
            Current = null;
            foreach (var entry in _entries)
            {
                if (entry.Contains(Time))
                    Current = entry.id;
            }
        }
    }
}
