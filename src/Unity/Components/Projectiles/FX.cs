/*
 * Instantiates an effect prefab and sets every AudioSource on the copy and its children to the
 * combat sound-effect volume from the sound manager. The positioned overload multiplies that
 * volume by fxMod, which defaults to 1. The other overload uses the plain volume.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles {
    public class FX {
        public static GameObject Spawn(GameObject original, Vector3 position, Quaternion rotation, float fxMod = 1.0f) {
            var returnObj = Object.Instantiate(original, position, rotation) as GameObject;

            // For example, a category volume of 0.8 with fxMod 0.5 sets each source to 0.4.
            foreach (var src in returnObj.GetComponentsInChildren<AudioSource>())
                src.volume = SoundManagerComponent.GetVolumeByCategory(SoundManagerComponent.AudioCategories.SFX_Combat) * fxMod;

            return returnObj;
        }

        public static GameObject Spawn(GameObject original) {
            var returnObj = Object.Instantiate(original) as GameObject;

            foreach (var src in returnObj.GetComponentsInChildren<AudioSource>())
                src.volume = SoundManagerComponent.GetVolumeByCategory(SoundManagerComponent.AudioCategories.SFX_Combat);

            return returnObj;
        }
    }
}
