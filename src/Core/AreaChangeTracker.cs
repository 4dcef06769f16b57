using System;
using System.Collections.Generic;
using Pixelpracht.Geometry2D;

namespace GalsaNia.BW.Game.Core
{
    public class AreaChangeTracker : IAreaChangeTracker
    {
        // used to join events when the same object changes more than once
        protected Rectangle2D? _dirtyRect;

        public event EventHandler<AreaChangeEventArgs> OnAreaChanged;

        protected void FlagDirty(int x, int y)
        {
            // The first change starts a rectangle of width and height 0 at that cell. Later
            // changes grow it to cover every cell changed until the next broadcast.
            if (!_dirtyRect.HasValue)
                _dirtyRect = new Rectangle2D(x, y, 0, 0);
            else
            {
                // Rectangle2D is a struct, so it is copied out, grown, and written back. Without
                // the write-back the change would be lost.
                Rectangle2D rect = _dirtyRect.Value;
                rect.Add(x, y);
                _dirtyRect = rect;
            }
        }

        protected void FlagDirty(int x, int y, int w, int h)
        {
            if (!_dirtyRect.HasValue)
                _dirtyRect = new Rectangle2D(x, y, w, h);
            else
            {
                Rectangle2D rect = _dirtyRect.Value;
                rect.Add(new Rectangle2D(x, y, w, h));
                _dirtyRect = rect;
            }
        }

        public void ForgetChanges()
        {
            _dirtyRect = null;
        }

        public void BroadcastChanges()
        {
            // With no listeners, the changes are still thrown away.
            if (OnAreaChanged != null && _dirtyRect.HasValue)
                OnAreaChanged(this, new AreaChangeEventArgs(_dirtyRect.Value));

            // The dirty area is reset in every case, so each change is reported only once.
            _dirtyRect = null;
        }
    }

    public class HexMap<T> : AreaChangeTracker
    {
        public IEnumerable<Hex> Keys
        {
            get
            {
                // Enumerates cells row by row: y in the outer loop, x in the inner loop.
                for (int y = 0; y < _height; y++)
                    for (int x = 0; x < _width; x++)
                        yield return new Hex(x, y);
            }
        }

        public IEnumerable<T> Values
        {
            get
            {
                for (int y = 0; y < _height; y++)
                    for (int x = 0; x < _width; x++)
                        yield return GetData(x, y);
            }
        }

        protected int _width;
        protected int _height;
        protected T[] _rawData;

        public virtual IEnumerable<Hex> Select(Predicate<T> predicate)
        {
            // Runs column by column, so the order differs from Keys and Values.
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                    if (predicate(_rawData[y * _width + x]))
                        yield return new Hex(x, y);
        }

        public virtual IEnumerable<Hex> SelectIn(Rectangle2D region, Predicate<T> predicate)
        {
            // Region is clamped to the valid cell indexes, and its bounds are inclusive. For
            // example, on a 10x8 map the largest region is x 0..9 and y 0..7.
            region.Constrain(0, 0, _width - 1, _height - 1);

            for (int y = (int)region.Y; y <= region.Bottom; y++)
                for (int x = (int)region.Left; x <= region.Right; x++)
                    if (predicate(_rawData[y * _width + x]))
                        yield return new Hex(x, y);
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        public int FieldCount
        {
            get { return _height * _width; }
        }

        public T this[int x, int y]
        {
            get { return GetData(x, y); }
            set { SetData(x, y, value); }
        }

        public T this[Hex hex]
        {
            get { return GetData(hex); }
            set { SetData(hex, value); }
        }

        public virtual void SetSize(int width, int height)
        {
            _width = width;
            _height = height;

            // Resizing throws away all existing data, and every cell falls back to default(T).
            _rawData = new T[FieldCount];

            // Dirty rectangles use width and height minus one. For a 10x8 map the area is 0,0 with
            // size 9,7, covering the last cell inclusively.
            FlagDirty(0, 0, width - 1, height - 1);
        }

        /// <summary>
        /// Sets all data items to the given data object.
        /// </summary>
        /// <param name="data">The object to fill the map with.</param>
        public virtual void Fill(T data)
        {
            Fill(0, 0, _width, _height, data);
        }

        /// <summary>
        /// Sets all data items in the given rectangle area to the given data object.
        /// </summary>
        /// <param name="x">X of the upper-left corner of the fill rectangle. (Array based)</param>
        /// <param name="y">Y of the upper-left corner of the fill rectangle. (Array based)</param>
        /// <param name="w">Width of the fill rectangle area.</param>
        /// <param name="h">Height of the fill rectangle area.</param>
        /// <param name="data">The object to fill the region with.</param>
        public virtual void Fill(int x, int y, int w, int h, T data)
        {
            if (x > _width) return;
            if (y > _height) return;
            // A negative origin shrinks the size by the same amount. For example, x = -2 with w =
            // 5 fills columns 0..2.
            if (x < 0) { w += x; x = 0; }
            if (y < 0) { h += y; y = 0; }

            // The loops stop at the map edge, so an oversized rectangle only fills the part that
            // lies on the map.
            for (int tx = x; (tx < (x + w)) && (tx < _width); tx++)
                for (int ty = y; (ty < (y + h)) && (ty < _height); ty++)
                    _rawData[ty * _width + tx] = data;

            // The flagged area is not clipped to the map, so it can reach past the map edge.
            FlagDirty(x, y, w - 1, h - 1);
        }

        /// <summary>
        /// Gets the object referenced by the specified Hex.
        /// </summary>
        /// <param name="hex">The Hex that defines the field.</param>
        /// <returns>The data object at the given field.</returns>
        public T GetData(Hex hex)
        {
            return GetData(hex.X, hex.Y);
        }

        /// <summary>
        /// Gets the object at the specified map field.
        /// </summary>
        /// <param name="x">The field's x position.</param>
        /// <param name="y">The field's y position.</param>
        /// <returns>The data object at the given field.</returns>
        public virtual T GetData(int x, int y)
        {
            // Reading outside the map returns default(T) and throws no error.
            if (x >= 0 && y >= 0 && x < _width && y < _height)
                return _rawData[y * _width + x];
            else
                return default(T);
        }

        /// <summary>
        /// Sets the object at the specified Hex.
        /// </summary>
        /// <param name="hex">The Hex that defines the field.</param>
        /// <param name="value">The data object to set on the field.</param>
        public void SetData(Hex hex, T value)
        {
            SetData(hex.X, hex.Y, value);
        }

        /// <summary>
        /// Sets the object at a specific map field.
        /// </summary>
        /// <param name="x">The x field's position.</param>
        /// <param name="y">The y field's position.</param>
        /// <param name="type">The data object to set on the field.</param>
        public virtual void SetData(int x, int y, T type)
        {
            // Writes outside the map are ignored and do not mark anything dirty.
            if (x >= 0 && y >= 0 && x < _width && y < _height)
            {
                _rawData[y * _width + x] = type;
                FlagDirty(x, y);
            }
        }

        /// <summary>
        /// Sets the object at a specific number of fields.
        /// This method does no checking at all and should be primarily used for state restoring.
        /// </summary>
        /// <param name="newIds">The object Ids to set on the field.</param>
        public void SetData(T[,] newIds)
        {
            // newIds is indexed [x, y] and must be at least Width by Height.
            for (int x = 0; x < _width; x++)
                for (int y = 0; y < _height; y++)
                    _rawData[y * _width + x] = newIds[x, y];

            FlagDirty(0, 0, _width - 1, _height - 1);
        }

        /// <summary>
        /// Gets a set of objects contained at the adjacent fields.
        /// </summary>
        /// <param name="fx">The field's x position.</param>
        /// <param name="fy">The field's y position.</param>
        /// <returns>An enumerator containing the data objects at the specific field's neighbours.</returns>
        public IEnumerable<T> GetAdjacentData(int fx, int fy)
        {
            return GetAdjacentData(new Hex(fx, fy));
        }

        /// <summary>
        /// Gets a set of objects contained at the adjacent fields.
        /// </summary>
        /// <param name="field">The field as a <see cref="Hex"/> object.</param>
        /// <returns>An enumerator containing the data objects at the specific field's neighbours.</returns>
        public IEnumerable<T> GetAdjacentData(Hex field)
        {
            int fx = field.X;
            int fy = field.Y;

            // Which cells count as neighbours depends on IsLow. A cell that is not low reaches the
            // row above at its sides, and a low cell reaches the row below.
            if (!field.IsLow)
            {
                if (fy > 0)
                    yield return this[fx, fy - 1]; // top
                if (fx + 1 < _width && fy > 0)
                    yield return this[fx + 1, fy - 1]; // top right
                if (fx + 1 < _width)
                    yield return this[fx + 1, fy]; // bottom right
                if (fy + 1 < _height)
                    yield return this[fx, fy + 1]; // bottom
                if (fx - 1 >= 0)
                    yield return this[fx - 1, fy]; // bottom left
                if (fx - 1 >= 0 && fy > 0)
                    yield return this[fx - 1, fy - 1]; // top left
            }
            else
            {
                if (fy > 0)
                    yield return this[fx, fy - 1]; // top
                if (fx + 1 < _width)
                    yield return this[fx + 1, fy]; // top right
                if (fx + 1 < _width && fy + 1 < _height)
                    yield return this[fx + 1, fy + 1]; // bottom right
                if (fy + 1 < _height)
                    yield return this[fx, fy + 1]; // bottom
                if (fx - 1 >= 0 && fy + 1 < _height)
                    yield return this[fx - 1, fy + 1]; // bottom left
                if (fx - 1 >= 0)
                    yield return this[fx - 1, fy]; // top left
            }
        }
    }
}
