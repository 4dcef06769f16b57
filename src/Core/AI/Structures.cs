/*
 * Keeps a sparse score map over hexes for AI code. ValueZone holds one float per Hex, and
 * FieldValue is the pair form it takes in and hands out. AiPerspective gives an AI a single object
 * through which it reaches the game and queues orders. Scores are built up by adding, then
 * adjusted in place by scaling, shifting, normalizing or inverting, and read back per hex or as a
 * whole.
 */
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI
{
    public class FieldValue
    {
        public float Value;
        public Hex Field;

        public FieldValue()
        { }
    }

    public class ValueZone
    {
        /// <summary>
        /// Only hexes that were added are present. Reads of any other hex fall back, to a default
        /// in GetValue and to the maximum in GetValueOrMax, so a hex never added differs from one
        /// stored as 0.
        /// </summary>
        private Dictionary<Hex, float> _fieldValues = new Dictionary<Hex, float>();

        public bool Empty
        {
            get { return _fieldValues.Count == 0; }
        }

        /// <summary>
        /// Adding accumulates: two calls with 2 and 3 on the same hex leave 5.
        /// </summary>
        public void AddValue(Hex pos, float value)
        {
            if (_fieldValues.ContainsKey(pos))
                _fieldValues[pos] += value;
            else
                _fieldValues[pos] = value;
        }

        public void AddValue(FieldValue fieldValue)
        {
            AddValue(fieldValue.Field, fieldValue.Value);
        }

        public void AddValues(IEnumerable<Hex> fields, float value)
        {
            foreach (Hex hex in fields)
                AddValue(hex, value);
        }

        public void AddValues(IEnumerable<FieldValue> fieldValues)
        {
            foreach (FieldValue fieldValue in fieldValues)
                AddValue(fieldValue.Field, fieldValue.Value);
        }

        /// <summary>
        /// Adds the same amount to every stored value, despite the parameter name. The keys are
        /// copied first so the dictionary is not written while its key collection is enumerated.
        /// </summary>
        public void AddValues(float scaleFactor)
        {
            foreach (Hex field in _fieldValues.Keys.ToArray())
                _fieldValues[field] += scaleFactor;
        }

        /// <summary>
        /// Unlike AddValue, this never creates an entry: scaling a hex not in the zone is ignored.
        /// </summary>
        public void ScaleValue(Hex pos, float scaleFactor)
        {
            if (_fieldValues.ContainsKey(pos))
                _fieldValues[pos] *= scaleFactor;
        }

        public void ScaleValue(FieldValue fieldValue)
        {
            ScaleValue(fieldValue.Field, fieldValue.Value);
        }

        public void ScaleValues(IEnumerable<Hex> fields, float value)
        {
            foreach (Hex hex in fields)
                ScaleValue(hex, value);
        }

        public void ScaleValues(IEnumerable<FieldValue> fieldValues)
        {
            foreach (FieldValue fieldValue in fieldValues)
                ScaleValue(fieldValue.Field, fieldValue.Value);
        }

        public void ScaleValues(float scaleFactor)
        {
            foreach (Hex field in _fieldValues.Keys.ToArray())
                _fieldValues[field] *= scaleFactor;
        }

        public void Remove(IEnumerable<Hex> fields)
        {
            foreach (Hex hex in fields)
                _fieldValues.Remove(hex);
        }

        public void Clear()
        {
            _fieldValues.Clear();
        }

        public bool Contains(Hex hex)
        {
            return _fieldValues.ContainsKey(hex);
        }

        /// <summary>
        /// Builds fresh FieldValue objects on each enumeration, so changing them does not change
        /// the zone.
        /// </summary>
        public IEnumerable<FieldValue> FieldValues
        {
            get
            {
                return _fieldValues.Select(kv => new FieldValue() { Field = kv.Key, Value = kv.Value });
            }
        }

        public IEnumerable<Hex> Fields
        {
            get { return _fieldValues.Keys; }
        }

        public IEnumerable<float> Values
        {
            get { return _fieldValues.Values; }
        }

        public float GetValue(Hex hex, float defaultValue = 0f)
        {
            float result = 0f;
            if (_fieldValues.TryGetValue(hex, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// An empty zone gives 0, a stored hex gives its own value, and any other hex gets the
        /// largest stored value; e.g. {A:2, B:5} returns 5 for an unknown hex.
        /// </summary>
        public float GetValueOrMax(Hex hex)
        {
            if (_fieldValues.Count == 0)
                return 0f;

            float result = 0f;
            if (_fieldValues.TryGetValue(hex, out result))
                return result;
            return _fieldValues.Values.Max();
        }

        /// <summary>
        /// Divides by the largest magnitude so every value lands in [-1, 1]; e.g. {-4, 2} becomes
        /// {-1, 0.5}. An all-zero zone is left as is.
        /// </summary>
        public void Normalize()
        {
            if (_fieldValues.Count == 0)
                return;

            float scale = System.Math.Max(System.Math.Abs(_fieldValues.Values.Max()), System.Math.Abs(_fieldValues.Values.Min()));
            if (scale != 0f)
                ScaleValues(1f / scale);
        }

        /// <summary>
        /// Replaces each value with its reciprocal, e.g. 4 becomes 0.25. Under float arithmetic a
        /// stored 0 becomes infinity.
        /// </summary>
        internal void Invert()
        {
            if (_fieldValues.Count == 0)
                return;

            foreach (var hex_val in _fieldValues.ToArray())
            {
                _fieldValues[hex_val.Key] = 1f / hex_val.Value;
            }
        }
    }

    //AiPerspective is a wrapper around the game instance,
    //so that an ai can just store a reference to the AiPerspective
    //and queue its orders through it.
    public class AiPerspective
    {
        private readonly GameInstance _game;

        public GameInstance Game { get { return _game; } }

        public AiPerspective(GameInstance context)
        {
            _game = context;
        }

        public void QueueOrder(Order order)
        {
            _game.OrderDispatcher.Queue(order);
        }
    }
}
