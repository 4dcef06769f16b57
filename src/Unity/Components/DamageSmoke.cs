/*
 * Unit component that spawns three effect objects as its children at Start: low smoke, high smoke
 * and a hidden stun effect. setSmoke switches between the two smoke levels, and Explode turns the
 * smoke off and spawns a short-lived explosion. The stun effect is shown and hidden on demand.
 * Start must run before the other methods, since they use the spawned objects.
 */
using GalsaNia.BW.Game.Unity.Components.Projectiles;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Units/DamageSmoke")]
    public class DamageSmoke : MonoBehaviour
    {
        public GameObject SmokeLow;
        public GameObject SmokeHigh;
        private GameObject goSmokeHigh;
        private GameObject goSmokeLow;
        public GameObject Explosion;
        public GameObject StunEffect;
        private GameObject goStunEffect;
        private const float LIGHTNING_CHANGE_EVERY = 0.8f;
        public float stunLightningRadius = 1.5f;

        public void Start()
        {
            goSmokeLow = FX.Spawn(SmokeLow, transform.position, Quaternion.identity);
            goSmokeLow.transform.parent = transform;

            goSmokeHigh = FX.Spawn(SmokeHigh, transform.position, Quaternion.identity);
            goSmokeHigh.transform.parent = transform;

            goStunEffect = FX.Spawn(StunEffect, transform.position, Quaternion.identity);
            goStunEffect.transform.parent = transform;
            goStunEffect.transform.position = transform.position;
            goStunEffect.SetActive(false);
        }

        /// <summary>
        /// Level 0 stops both emitters, 1 emits only the low smoke and 2 only the high smoke. Any
        /// other value leaves both unchanged. Stopping emission lets particles that are already
        /// alive play out.
        /// </summary>
        public void setSmoke(int i)
        {
            if (i == 0)
            {
                goSmokeLow.particleSystem.enableEmission = false;
                goSmokeHigh.particleSystem.enableEmission = false;
            }
            else if (i == 1)
            {
                goSmokeLow.particleSystem.enableEmission = true;
                goSmokeHigh.particleSystem.enableEmission = false;
            }
            else if (i == 2)
            {
                goSmokeHigh.particleSystem.enableEmission = true;
                goSmokeLow.particleSystem.enableEmission = false;
            }
        }

        public void Explode()
        {
            setSmoke(0);
            // Placed 0.1 above the parent's position, so the component needs a parent. The
            // explosion is unparented so it stays where the unit was, and it is destroyed after 3
            // seconds.
            GameObject goExplo = FX.Spawn(Explosion, transform.parent.position + new Vector3(0, 0.1f, 0), Quaternion.identity);
            goExplo.transform.parent = null;
            Destroy(goExplo, 3);
        }

        public void Update()
        {

        }

        internal void ShowStunEffect()
        {
            goStunEffect.SetActive(true);
        }

        internal void HideStunEffect()
        {
            goStunEffect.SetActive(false);
        }
    }
}
