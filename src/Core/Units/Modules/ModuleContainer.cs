/*
 * Holds a unit's modules in insertion order and routes orders to callbacks that modules register
 * for each order type. Modules are added first, then Init hands each module this container so it
 * can find its siblings and register callbacks, and Update and Deinit forward to every module in
 * the same order. ExecuteOrder runs every callback registered for any type the order is an
 * instance of, so a callback for a base order type also receives derived orders, and it reports
 * whether any callback returned true. A non-generic wrapper base lets callbacks of different order
 * types share one dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using System.Linq;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class ModuleContainer : IModuleContainer, IEnumerable<Module>, IEnumerable
    {
        /// <summary>
        /// Kept free of duplicates and nulls by Add.
        /// </summary>
        private List<Module> _modules;

        public Unit Unit { get; private set; }

        /// <summary>
        /// Keyed by the order type a callback was registered for, not by the runtime type of
        /// executed orders.
        /// </summary>
        Dictionary<Type, List<CallbackWrapper>> _listeners;

        public ModuleContainer(Unit unit)
        {
            _modules = new List<Module>();
            _listeners = new Dictionary<Type, List<CallbackWrapper>>();
            Unit = unit;
        }

        public void Deinit()
        {
            foreach (var module in _modules)
            {
                module.Deinit();
            }
        }

        public bool ExecuteOrder(Order o)
        {
            var t = o.GetType();
            var res = false;
            foreach(var ot in _listeners.Keys)
            {
                // For example, a LayMineOrder reaches callbacks registered for LayMineOrder and
                // for FieldInteractOrder alike, and the order in which types are visited follows
                // dictionary enumeration.
                if(ot.IsInstanceOfType(o))
                {
                    foreach(var callback in _listeners[ot])
                    {
                        // Callbacks are not short-circuited, so every matching callback runs even
                        // after one returns true.
                        if (callback.Call(o))
                        {
                            res = true;
                        }
                    }
                }
            }

            return res;
        }

        public void Add(Module module)
        {
            // Null modules and modules already present are ignored.
            if (module == null)
                return;

            if (!_modules.Contains(module))
                _modules.Add(module);
        }

        public void Remove(Module module)
        {
            if (_modules.Contains(module))
                _modules.Remove(module);
        }

        public void Init()
        {
            // All modules are added before any Init runs, so a module's FindFirst inside Init
            // finds siblings wherever they sit in the list.
            foreach (var module in _modules)
            {
                module.Init(this);
            }
        }

        public void Update(float dtime)
        {
            foreach (var module in _modules)
            {
                module.Update(dtime);
            }
        }

        /// <summary>
        /// The non-generic base lets lists of callbacks for different order types share one
        /// dictionary.
        /// </summary>
        abstract class CallbackWrapper
        {
            public abstract bool Call(Order o);
            public abstract bool Matches(object other);
        }

        class CallbackWrapper<T> : CallbackWrapper where T : Order
        {
            Module.ExecuteOrderCallback<T> callback;

            public CallbackWrapper(Module.ExecuteOrderCallback<T> callback)
            {
                this.callback = callback;
            }

            public override bool Call(Order o)
            {
                // ExecuteOrder calls this only for orders that are instances of the registered
                // type, so the cast yields an order of type T there.
                return this.callback(o as T);
            }

            public override bool Matches(object other)
            {
                // Delegate equality compares target and method, so passing the same method of the
                // same module matches.
                return this.callback.Equals(other);
            }
        }

        //typesafe wrapper for readability and safety. Internally inheritance used for type erasure
        public void RegisterCallback<T>(Module.ExecuteOrderCallback<T> callback) where T : Order
        {
            var ot = typeof(T);
            if (!_listeners.ContainsKey(ot))
            {
                _listeners[ot] = new List<CallbackWrapper>();
            }
            _listeners[ot].Add(new CallbackWrapper<T>(callback));
        }

        //typesafe wrapper for readability and safety. Internally inheritance used for type erasure
        public void DeregisterCallback<T>(Module.ExecuteOrderCallback<T> callback) where T : Order
        {
            var ot = typeof(T);
            // Removes every wrapper holding an equal delegate, and a callback must have been
            // registered for T first or the dictionary lookup throws.
            _listeners[ot].RemoveAll((Foo) => Foo.Matches(callback));
        }

        /// <summary>
        /// Changing the module list while enumerating throws, as List enumerators do.
        /// </summary>
        public IEnumerator<Module> GetEnumerator()
        {
            foreach (var module in _modules)
            {
                yield return module;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var module in _modules)
            {
                yield return module;
            }
        }

        /// <summary>
        /// Lazy: each module is tested against T only as the sequence is enumerated.
        /// </summary>
        public IEnumerable<T> Find<T>() where T: class
        {
            foreach (var module in _modules)
            {
                if (module is T)
                {
                    yield return module as T;
                }
            }
        }

        /// <summary>
        /// Returns the first module of type T in insertion order, or null if there is none.
        /// </summary>
        public T FindFirst<T>() where T: class
        {
            foreach (var module in _modules)
            {
                if (module is T)
                {
                    return module as T;
                }
            }
            return null;
        }
    }
}
