/*
 * Unity component that fires a volley of projectiles at a world position and reports through Done
 * when the volley is over. LaunchAt resets state and schedules Launch once per shot through
 * Invoke. Each Launch plays the sound and spawns a muzzle flash and a projectile aimed at the
 * stored target. Update calls Finish once all shots are out and every projectile reports done, and
 * Finish destroys the projectiles.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Unity.Components.Projectiles;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Units/Projectile Launcher")]
    public class ProjectileLauncher : MonoBehaviour
    {
        public GameObject ProjectilePrefab;


        public GameObject MuzzleFlash;

        public float LaunchOffset;

        public AudioClip launchSound;

        public int Shots = 1;
        public float BetweenShots = 0.0f;

        public string useForWeaponType = "";

        private bool launched;

        public bool Done { get; set; }

        private Vector3 _target;

        List<GameObject> _projectiles = new List<GameObject>();

        private int _shot = 0;

        internal void LaunchAt(Vector3 target)
        {
            launched = true;
            Done = false;
            _projectiles.Clear();
            _shot = 0;
            _target = target;
            for (var i = 0; i < Shots; i++)
            {
                // Example: LaunchOffset 0.2, BetweenShots 0.1 and Shots 3 fire at 0.2, 0.3 and 0.4
                // seconds.
                Invoke("Launch", LaunchOffset + BetweenShots * i);
            }
        }

        internal void Launch()
        {
            if (launchSound != null)
            {
                audio.minDistance = 50;
                audio.maxDistance = 50;
                audio.PlayOneShot(launchSound, SoundManagerComponent.GetVolumeByCategory(SoundManagerComponent.AudioCategories.SFX_Combat));
            }

            if (MuzzleFlash)
            {
                GameObject flash = FX.Spawn(
                    MuzzleFlash,
                    transform.position,
                    transform.rotation,
                    1.0f);
                // The flash is destroyed half a second after it spawns.
                Destroy(flash, 0.5f);
            }

            if (ProjectilePrefab != null)
            {
                GameObject go = FX.Spawn(ProjectilePrefab);
                go.transform.position = transform.position;
                var projectile=go.GetComponent<Projectile>();
                projectile.Time = 0.0f;
                projectile.TargetPosition = _target;
                _projectiles.Add(go);
            }

            // The shot is counted even when no projectile prefab is set, so Update can still
            // finish a volley that spawns nothing.
            _shot++;
        }

        internal void Finish()
        {
            Done = true;
            foreach (GameObject projectile in _projectiles)
            {
                Destroy(projectile);
            }
        }

        public void Update()
        {
            if (Done)
            {
                return;
            }
            // Starting from launched keeps a launcher that was never fired from finishing, even
            // when Shots is 0.
            var res = launched;
            if (_shot == Shots)
            {
                foreach (GameObject projectileGO in _projectiles)
                {
                    var projectile = projectileGO.GetComponent<Projectile>();
                    // Every projectile must report done; when none were spawned, the volley
                    // finishes as soon as the last shot is counted.
                    res = res && projectile.Done;
                }
                if (res)
                {
                    Finish();
                }
            }
        }
    }
}
