using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Behaviours
{
    /// <summary>
    /// A text that floats up from a point of the scene, such as a battle message.
    /// </summary>
    public interface IFloatingText
    {
        void Awake();

        void SpawnAt(Transform parent, Vector3 anchor);

        void Init(string text, Color color);
    }
}
