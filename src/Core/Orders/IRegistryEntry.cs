namespace GalsaNia.BW.Game.Core.Orders
{
    /// <summary>
    /// Something the ObjectRegistry finds by its id (units, the processor, the game).
    /// </summary>
    public interface IRegistryEntry
    {
        string UniqueID { get; }
    }

    /// <summary>
    /// Finds registered entries by id.
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// Null when the id is unknown or the entry is not a T.
        /// </summary>
        T Find<T>(string id) where T : class;
    }

    /// <summary>
    /// Something that orders are addressed to and that carries them out.
    /// </summary>
    public interface IOrderExecuter : IRegistryEntry
    {
        bool ExecuteOrder(Order order);
    }
}
