namespace GalsaNia.BW.Game.Unity.DebugView
{
    /// <summary>
    /// The groups MemoryData counts objects in.
    /// </summary>
    public enum MemoryDataType
    {
        AudioManager,
        Mesh,
        RenderTexture,
        Texture,
        Audio,
        Animation,
        Materials,
        Shader,
        Script,
        AssetBundle,
        GameObject,
        ScriptableObject,
        Components,
        Other
    }
}
