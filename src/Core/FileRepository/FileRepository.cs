/*
 * Loads files and converts their bytes into objects of type T. Small files are kept in an
 * in-memory cache bounded by total byte size, with least-recently-used eviction. GetObject checks
 * the file's size on disk: files over FileSizeThreshold are converted on every call and never
 * cached, while smaller ones are loaded once and moved to the end of the LRU list on each access.
 * Bytes come from the first added loader whose path predicate matches, or else from a plain file
 * read, and then pass through the converter given to the constructor. Evictions raise Full.
 * GetObject and the threshold setters lock the repository while they touch the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalsaNia.BW.Game.Core.FileRepository
{
    public class FileRepository<T>
    {
        public event EventHandler Full;
        private readonly Dictionary<string, T> _cachedObjects;
        private readonly LinkedList<string> _lru;
        /// <summary>
        /// Sum of the byte sizes recorded in _sizes for every cached path.
        /// </summary>
        private int _memSize;
        private int _cacheSizeThreshold;
        private int _fileSizeThreshold;
        private readonly Func<byte[], T> _fByte;
        /// <summary>
        /// Byte length recorded per cached path, so that removal subtracts exactly what was added.
        /// </summary>
        private readonly Dictionary<string, int> _sizes;
        private readonly List<IFileRepositoryLoader> _loaders;
        private readonly IFileRepositoryLoader _standardLoader;

        private FileRepository()
        {
            _cachedObjects = new Dictionary<string, T>();
            _lru = new LinkedList<string>();
            // The cache limit must be set first. While the constructor runs both limits are still
            // 0, so setting FileSizeThreshold to 8192 first would throw because 8192 exceeds 0.
            CacheSizeThreshold = 128 * 1048576;
            FileSizeThreshold = 8 * 1024;
            _sizes = new Dictionary<string, int>();
            _loaders = new List<IFileRepositoryLoader>();
            // Fallback loader that matches every path and reads the whole file from disk.
            _standardLoader = new StandardLoader(s => true, GetUncachedBuffer);
        }

        public FileRepository(Func<byte[], T> f) : this()
        {
            _fByte = f;
        }

        public int FileSizeThreshold
        {
            get { return _fileSizeThreshold; }
            set
            {
                // Keeps the file limit at or below the cache limit, so that any file allowed into
                // the cache can fit in it.
                if (value > _cacheSizeThreshold)
                {
                    throw new ArgumentException("This won't cache");
                }

                var original = _fileSizeThreshold;
                _fileSizeThreshold = value;
                // Only lowering the limit needs work: cached entries whose file now exceeds it are
                // dropped.
                if(value < original)
                {
                    lock(this)
                    {
                        CheckFileSizes();
                    }
                }
            }
        }

        public int CacheSizeThreshold
        {
            get { return _cacheSizeThreshold; }
            set
            {
                if (value < _fileSizeThreshold)
                {
                    throw new ArgumentException("This won't cache");
                }

                var original = _cacheSizeThreshold;
                _cacheSizeThreshold = value;
                // Lowering the limit evicts least recently used entries until the total fits
                // again.
                if (value < original)
                {
                    lock(this)
                    {
                        DoReplacement();
                    }
                }
            }
        }

        public T GetObject(string path)
        {
            int size;
            lock(this)
            {
                // The length is read from disk on every call, so the path must name an existing
                // file even when a custom loader supplies the bytes. A cached file that has since
                // grown past the limit is returned uncached.
                if(new FileInfo(path).Length > _fileSizeThreshold)
                    return GetUncachedObject(path, out size);

                if (!_cachedObjects.ContainsKey(path))
                {
                    AddObject(path);
                }
                else
                {
                    // Removing and then re-appending the path moves it to the most recently used
                    // end.
                    _lru.Remove(path);
                }

                _lru.AddLast(path);

                return _cachedObjects[path];
            }
        }

        public void GetObjectAsynchronous(string path, Action<T> callback)
        {
            Action a = () =>
                           {
                               callback(GetObject(path));
                           };
            // The callback runs on a thread-pool thread, not on the caller's thread.
            System.Threading.ThreadPool.QueueUserWorkItem(_ => a());
        }

        public void AddLoader(Predicate<string> pathPredicate, Func<string, byte[]> f)
        {
            AddLoader(new StandardLoader(pathPredicate, f));
        }

        public void AddLoader(IFileRepositoryLoader loader)
        {
            _loaders.Add(loader);
        }

        private static byte[] GetUncachedBuffer(string path)
        {
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var data = new byte[stream.Length];
                stream.Read(data, 0, (int) stream.Length);

                return data;
            }
        }

        private void AddObject(string path)
        {
            int size;
            var obj = GetUncachedObject(path, out size);
            // The size counted is the length of the loader's buffer, not the file length on disk.
            _memSize += size;

            _sizes.Add(path, size);
            _cachedObjects.Add(path, obj);
            // Eviction starts from the least recently used end. GetObject appends the new path to
            // the LRU list only after this call returns.
            DoReplacement();
        }

        public T GetUncachedObject(string path, out int length)
        {
            // Loaders are tried in the order they were added, and the first match wins.
            var loader = _loaders.FirstOrDefault(each => each.MatchPath(path)) ?? _standardLoader;

            var buffer = loader.Load(path);
            length = buffer.Length;
            return _fByte(buffer);
        }

        private void DoReplacement()
        {
            // Full is raised once per evicted entry. For example, with a limit of 100, two cached
            // entries of 40 and a new one of 50, the total of 130 drops to 90 after one eviction,
            // so Full fires once.
            while (_memSize > _cacheSizeThreshold)
            {
                RemoveBuffer(_lru.First.Value);
                OnFull();
            }
        }

        private void CheckFileSizes()
        {
            // ToList takes a snapshot of the keys, because RemoveBuffer changes the dictionary
            // while the loop runs.
            foreach(var each in _cachedObjects.Keys.Where(each => new FileInfo(each).Length > _fileSizeThreshold).ToList())
            {
                RemoveBuffer(each);
            }
        }

        private void RemoveBuffer(string path)
        {
            // Keeps all three structures and the running total consistent by subtracting the
            // recorded size.
            _memSize -= _sizes[path];
            _cachedObjects.Remove(path);
            _lru.Remove(path);
            _sizes.Remove(path);
        }

        protected virtual void OnFull()
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate.
            var handler = Full;
            if(handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adapts a path predicate and a byte-loading function to the loader interface.
        /// </summary>
        private class StandardLoader : IFileRepositoryLoader
        {
            private readonly Predicate<string> _pathPredicate;
            private readonly Func<string, byte[]> _func;

            public StandardLoader(Predicate<string> pathPredicate, Func<string, byte[]> func)
            {
                _pathPredicate = pathPredicate;
                _func = func;
            }

            #region IFileRepositoryLoader Members

            public Predicate<string> MatchPath
            {
                get { return _pathPredicate; }
            }

            public Func<string, byte[]> Load
            {
                get { return _func; }
            }

            #endregion
        }
    }
}
