namespace GalsaNia.BW.Game.Core.Resources.Serialization
{
    /// <summary>
    /// Loads, saves and creates one kind of T for a LoaderCollection.
    /// </summary>
    public interface ILoader<T>
    {
        /// <summary>
        /// The loaded item, or null when the node isn't this loader's kind.
        /// </summary>
        T Load(IGraphSerializer itemSerializer);

        /// <summary>
        /// False when the item isn't this loader's kind.
        /// </summary>
        bool Save(T item, IGraphSerializer itemSerializer);

        T CreateNew();

        string Name { get; }
    }
}
