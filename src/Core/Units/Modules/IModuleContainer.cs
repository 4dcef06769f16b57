using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// What a module sees of the unit it belongs to: the unit, the other modules and the order
    /// callbacks.
    /// </summary>
    public interface IModuleContainer
    {
        Unit Unit { get; }

        void RegisterCallback<T>(Module.ExecuteOrderCallback<T> callback) where T : Order;

        T FindFirst<T>() where T : class;

        IEnumerable<T> Find<T>() where T : class;
    }
}
