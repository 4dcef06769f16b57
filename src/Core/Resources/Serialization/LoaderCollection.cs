/*
 * Keeps an ordered chain of loaders for one item type and gives each load, save or create request
 * to the first loader that accepts it, trying them in the order they were added. An "IsNull"
 * attribute written by Save lets Load return the default value for a saved null without asking any
 * loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Resources.Serialization
{
    public class LoaderCollection<T> : IEnumerable<ILoader<T>>
    {
        private readonly LinkedList<ILoader<T>> _loaders;

        public LoaderCollection()
        {
            _loaders = new LinkedList<ILoader<T>>();
        }

        public T Load(IGraphSerializer itemSerializer)
        {
            try
            {
                bool isNull = itemSerializer.GetAttribute("IsNull", false);
                if(!isNull)
                {
                    // Loaders are asked lazily, in order, and the first non-null result is
                    // returned. If every loader returns null, First throws, and the catch reports
                    // "No loader found"; an InvalidOperationException thrown inside a loader is
                    // reported the same way.
                    return _loaders.Select(each => each.Load(itemSerializer)).First(each => !Equals(each, null));
                }
                else
                {
                    return default(T); 
                }
            }
            catch (InvalidOperationException)
            {
                throw new Exception(string.Format("No loader found for {0}{1}", Environment.NewLine, itemSerializer.ToString()));
            }
        }

        public void Save(T item, IGraphSerializer itemSerializer)
        {
            bool isNull = item == null;
            itemSerializer.SetAttribute("IsNull", isNull);
            if(isNull)
            {
                return;
            }

            // Any stops at the first loader whose Save returns true, so later loaders are not
            // tried.
            if (!_loaders.Any(each => each.Save(item, itemSerializer)))
            {
                throw new Exception("No loader found for " + item.GetType());
            }
        }

        public IEnumerable<string> LoaderNames
        {
            get { return _loaders.Select(each => each.Name); }
        }

        public T CreateNew(string name)
        {
            // Matches the exact name; with no match, First throws InvalidOperationException.
            return _loaders.First(each => each.Name == name).CreateNew();
        }

        public void AddLoader(ILoader<T> loader)
        {
            _loaders.AddLast(loader);
        }

        public IEnumerator<ILoader<T>> GetEnumerator()
        {
            return _loaders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
