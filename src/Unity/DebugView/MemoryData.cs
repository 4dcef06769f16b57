/*
 * Takes snapshots of every loaded Unity object, sorted into coarse categories by GetType.
 * RefreshData counts objects per category and builds a text summary with the change since the
 * previous refresh, which Print shows through GUILayout. DumpData also sums runtime memory per
 * category and writes a timestamped log file with totals, percentages, Mono heap figures and
 * object names per category. Both methods share TypeCount, Total and related fields, while
 * TypeMemory and TotalMem are filled only by DumpData, so the memory string accessors report the
 * last dump. GetDumpPath picks the log folder by platform.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.DebugView
{
    public class MemoryData
    {
        public string Scene { get; set; }
        public int Total { get; set; }
        public long TotalMem { get; set; }
        /// <summary>
        /// Counts from the previous RefreshData, kept so the next refresh can print per-category
        /// differences.
        /// </summary>
        public SortedDictionary<MemoryDataType, int> OldTypeCount { get; set; }
        public SortedDictionary<MemoryDataType, int> TypeCount { get; set; }
        public SortedDictionary<MemoryDataType, long> TypeMemory { get; set; }

        /// <summary>
        /// Summary text built by RefreshData and shown by Print, one line per category.
        /// </summary>
        private string dataString = "";

        public MemoryData()
        {
            OldTypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeMemory = new SortedDictionary<MemoryDataType, long>();
        }

        /// <summary>
        /// Empties TypeCount in place, so the next RefreshData takes that empty map as the previous
        /// counts and prints no differences. dataString and OldTypeCount are left as they were.
        /// </summary>
        public void Clear()
        {
            Scene = "";
            Total = 0;
            TotalMem = 0;
            TypeCount.Clear();
            TypeMemory.Clear();
        }

        public void RefreshData(string sceneName)
        {
            Debug.Log("refresh!");
            Scene = sceneName;
            var data = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            Total = data.Length;
            // A fresh dictionary replaces TypeCount rather than clearing it, so OldTypeCount keeps
            // the previous counts intact.
            OldTypeCount = TypeCount;
            TypeCount = new SortedDictionary<MemoryDataType, int>();
            foreach (UnityEngine.Object obj in data)
            {
                MemoryDataType type = GetType(obj);
                if (!TypeCount.ContainsKey(type))
                {
                    TypeCount.Add(type, 0);
                }
                TypeCount[type]++;
            }

            dataString = "";
            foreach (KeyValuePair<MemoryDataType, int> pair in TypeCount)
            {
                // Counts are zero-padded to four digits to keep the columns aligned.
                dataString += pair.Value.ToString("0000") + "\t" + pair.Key;
                // A delta is added only for categories seen last time whose count changed: 12
                // meshes now against 10 before gives "0012\tMesh\t2". New categories get no delta.
                if (OldTypeCount.ContainsKey(pair.Key) && (pair.Value - OldTypeCount[pair.Key] != 0))
                {
                    dataString += "\t" + (pair.Value - OldTypeCount[pair.Key]);
                }
                dataString += "\n";
            }
        }

        public void DumpData(string sceneName)
        {
            Scene = sceneName;
            // Counts and memory are rebuilt from scratch here. The counts this leaves become the
            // baseline for the next RefreshData.
            TypeCount.Clear();
            TypeMemory.Clear();

            var data = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            var dataByType = new SortedDictionary<MemoryDataType, List<MemoryDataSet>>();

            Total = 0;
            TotalMem = 0;
            foreach (UnityEngine.Object obj in data)
            {
                var dataSet = new MemoryDataSet();
                dataSet.Type = GetType(obj);
                dataSet.Name = obj.name;
                dataSet.Id = obj.GetInstanceID();
                dataSet.TypeName = obj.GetType().FullName;
                
                // The runtime size comes back in bytes as an int and is summed into the long
                // totals.
                dataSet.Size = Profiler.GetRuntimeMemorySize(obj);
                
                // All three per-type maps gain a key together, so the TypeCount lookup while
                // writing memory per type always finds its key.
                if (!dataByType.ContainsKey(dataSet.Type)) 
                {
                    dataByType.Add(dataSet.Type, new List<MemoryDataSet>());
                    TypeMemory.Add(dataSet.Type, 0);
                    TypeCount.Add(dataSet.Type, 0);
                }
                dataByType[dataSet.Type].Add(dataSet);
                TypeMemory[dataSet.Type] += dataSet.Size;
                TypeCount[dataSet.Type]++;
                Total++;
                TotalMem += dataSet.Size;
            }

            var path = GetFilename(sceneName);
            // File names resolve to the second, so two dumps of the same scene within one second
            // write to the same path.
            var writer = File.CreateText(path);

            writer.WriteLine(sceneName);
            writer.WriteLine("--");
            writer.WriteLine();
            writer.WriteLine(GetMemString(TotalMem) + "\t" + Total + "\t Total");
            
            // write out memory per type
            foreach (KeyValuePair<MemoryDataType,long> pair in TypeMemory)
            {
                // Each line holds size, share of TotalMem, object count and category.
                writer.WriteLine(GetMemString(pair.Value) + "\t" + GetPercentString(pair.Value, TotalMem) + "\t" + TypeCount[pair.Key] + "\t" + pair.Key);
            }
            writer.WriteLine();
            
            // write mono memory
            writer.WriteLine("MonoUsedSize:\t" + GetMemString(global::UnityEngine.Profiler.GetMonoUsedSize()));
            writer.WriteLine("MonoHeapSize:\t" + GetMemString(global::UnityEngine.Profiler.GetMonoHeapSize()));
            writer.WriteLine();
            
            // write out data by type
            foreach (KeyValuePair<MemoryDataType, List<MemoryDataSet>> pair in dataByType)
            {
                writer.WriteLine("#### " + pair.Key.ToString() + " ####");
                
                // Sorting uses MemoryDataSet.CompareTo, which orders names descending.
                pair.Value.Sort();
                foreach (MemoryDataSet set in pair.Value)
                {
                    writer.WriteLine((string.IsNullOrEmpty(set.Name) ? "-" : set.Name));
                }
                writer.WriteLine();
            }

            writer.Close();
            Debug.Log("Dump created!");
        }

        /// <summary>
        /// The first match wins, so order matters. RenderTexture is tested before its base Texture,
        /// and MonoBehaviour, GameObject and ScriptableObject before the general Component test.
        /// Anything named AudioManager gets its own category whatever its type.
        /// </summary>
        private MemoryDataType GetType(UnityEngine.Object obj)
        {
            if (obj.name == "AudioManager")
                return MemoryDataType.AudioManager;
            if (IsType<Mesh>(obj))
                return MemoryDataType.Mesh;
            if (IsType<RenderTexture>(obj))
                return MemoryDataType.RenderTexture;
            if (IsType<UnityEngine.Texture>(obj))
                return MemoryDataType.Texture;
            if (IsType<AudioClip>(obj))
                return MemoryDataType.Audio;
            if (IsType<AnimationClip>(obj))
                return MemoryDataType.Animation;
            if (IsType<Material>(obj))
                return MemoryDataType.Materials;
            if (IsType<Shader>(obj))
                return MemoryDataType.Shader;
            if (IsType<MonoBehaviour>(obj))
                return MemoryDataType.Script;
            if (IsType<AssetBundle>(obj))
                return MemoryDataType.AssetBundle;
            if (IsType<GameObject>(obj))
                return MemoryDataType.GameObject;
            if (IsType<ScriptableObject>(obj))
                return MemoryDataType.ScriptableObject;
            if (IsType<Component>(obj))
                return MemoryDataType.Components;
            return MemoryDataType.Other;
                    
        }

        /// <summary>
        /// Matches T itself or any subclass of T.
        /// </summary>
        private bool IsType<T>(UnityEngine.Object obj)
        {
            return obj is T || obj.GetType().IsSubclassOf(typeof(T));
        }

        internal void Print()
        {
            GUILayout.Label("Scene: " + Scene);
            GUILayout.Label("Total: " + Total);
            GUILayout.Label(dataString);
        }

        /// <summary>
        /// Reads TypeMemory, which only DumpData fills; a category absent from the last dump throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetMemString(MemoryDataType type)
        {
            return GetMemString(TypeMemory[type]);
        }

        internal string GetPercentString(MemoryDataType type)
        {
            return GetPercentString(TypeMemory[type], TotalMem);
        }

        /// <summary>
        /// Below 1024 prints whole bytes. 1536 gives "1.500 kb", and 1048576 gives "1.000 mb".
        /// </summary>
        private string GetMemString(long value)
        {
            if (value < 1024)
                return value + " b";
            if (value < 1048576)
            {
                double kbval = value / (double)1024;
                return kbval.ToString(".000") + " kb";
            }
            return (value / (double)1048576).ToString(".000") + " mb";
        }

        /// <summary>
        /// A value of 25 against a max of 200 gives "12.50%".
        /// </summary>
        private string GetPercentString(double value, double max)
        {
            return ((value / max) * 100).ToString("0.00") + "%";
        }

        private string GetFilename(string scene)
        {
            System.DateTime now = System.DateTime.Now;
            // Builds a name of the form year-MM-DD-hh-mm-ss, with every part after the year padded
            // to two digits.
            string filename = now.Year.ToString("00") + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "-" + now.Hour.ToString("00") + "-" + now.Minute.ToString("00") + "-" + now.Second.ToString("00");

            // The scene name is appended with any "scenes_" text removed, so "scenes_menu" adds "
            // menu". This is skipped on Xbox 360.
            if (!string.IsNullOrEmpty(scene) && Application.platform != RuntimePlatform.XBOX360)
            {
                filename += " " + scene.Replace("scenes_", "");
            }

            filename += ".log";

            return Path.Combine(GetDumpPath(), filename);
        }

        /// <summary>
        /// Xbox 360 uses the data path, and PS3 the folder two levels above it. Other platforms use
        /// a fixed memdump folder under the user's documents, which only this branch creates if
        /// missing.
        /// </summary>
        public static string GetDumpPath()
        {
            string path = "";
            if (Application.platform == RuntimePlatform.XBOX360)
            {
                path = Application.dataPath;
            }
            else if (Application.platform == RuntimePlatform.PS3)
            {
                // find the data folder from the path
                path = Application.dataPath;
                path = Path.Combine(path, "..");
                path = Path.Combine(path, "..");
            }
            else
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                path = Path.Combine(path, "The Raven");
                path = Path.Combine(path, "memdump");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            return path;
        }

        internal string GetTotalMemString()
        {
            return GetMemString(TotalMem);
        }
    }

    /// <summary>
    /// One object's record in a dump. CompareTo compares the other record's name against this one,
    /// reversing the usual order, and falls back to hash codes for other kinds of object.
    /// </summary>
    internal class MemoryDataSet:IComparable
    {
        public MemoryDataType Type { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public int Id { get; set; }
        public int Size { get; set; }

        public int CompareTo(object obj)
        {
            MemoryDataSet a = obj as MemoryDataSet;
            if (a != null)
            {
                return a.Name.CompareTo(Name);
            }
            return obj.GetHashCode().CompareTo(GetHashCode());
        }
    }
}
