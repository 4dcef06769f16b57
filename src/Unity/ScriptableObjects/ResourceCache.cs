/*
 * Caches Resources.LoadAll results per folder path and element type. Each pair is loaded once, and
 * the same list is returned afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class ResourceCache
    {
        public static IList<T> Get<T>(string path)
        {
            // The key joins the path and the type's full name, so one folder yields separate
            // entries per type.
            string key = path + typeof (T);
            if (!_cache.ContainsKey(key))
            {
                _cache[key] = new List<T>(Resources.LoadAll(path, typeof (T)).OfType<T>());
            }

            return _cache[key] as IList<T>;
        }

        private static Dictionary<string, IList> _cache = new Dictionary<string, IList>();
    }
}
