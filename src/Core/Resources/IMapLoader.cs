namespace GalsaNia.BW.Game.Core.Resources
{
    /// <summary>
    /// Loads and saves one section of a map file (the child of the map node it is registered for).
    /// </summary>
    public interface IMapLoader
    {
        void LoadMap(IGraphSerializer element);

        void SaveMap(IGraphSerializer element);
    }
}
