namespace GalsaNia.BW.Game.Core
{
    /// <summary>
    /// The engine's editor, when the game runs inside it.
    /// </summary>
    public interface IUnityEditor
    {
        void SetDirty(UnityEngine.Object o);

        void CreateAsset(UnityEngine.Object o, string path);
    }
}
