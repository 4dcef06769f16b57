namespace GalsaNia.BW.Game.Core.Resources
{
    /// <summary>
    /// Reads one section of a manifest file (the child of the root whose name it is registered
    /// under).
    /// </summary>
    public interface IManifestLoader
    {
        void LoadManifest(IGraphSerializer section);
    }
}
