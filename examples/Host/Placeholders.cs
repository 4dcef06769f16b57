// Blank placeholder assets for the art the game has none of.
using GalsaNia.BW.Game.Unity.Components;
using GalsaNia.BW.Game.Unity.Components.Projectiles;
using UnityEngine;

namespace GalsaNia.BW.Game.Host
{
    public static class Placeholders
    {
        public static Texture2D Texture(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        public static Material Material(string name)
        {
            return new Material(Shader.Find(name)) { name = name };
        }

        /// <summary>
        /// An empty object that only serves to be cloned; it outlives scene loads like an asset.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            return prefab;
        }

        /// <summary>
        /// A unit's visual: a root holding the model, a child tagged "Unit" and named after the unit
        /// with a blank mesh, a material and its blank driving and attack clips, a child tagged
        /// "Wreck" for what it leaves, one tagged "DamageEffect" for its smoke, a launcher of shells,
        /// the clips' sound player and a trail.
        /// </summary>
        public static GameObject Model(string name)
        {
            var root = Prefab(name);
            var model = new GameObject(name) { tag = "Unit" };
            model.transform.parent = root.transform;
            var animation = WithMesh(model, name).AddComponent<Animation>();
            var sounds = root.AddComponent<AnimationSoundPlayer>();
            var clips = new[] { "anfahren", "fahren", "anhalten", "attack" };
            sounds.AnimationSounds = new AnimationSound[clips.Length];
            for (int i = 0; i < clips.Length; i++)
            {
                var clip = new AnimationClip { name = name + "@" + clips[i], length = 0.5f, wrapMode = clips[i] == "fahren" ? WrapMode.Loop : WrapMode.Once };
                animation.AddClip(clip, clip.name);
                sounds.AnimationSounds[i] = new AnimationSound { Animation = clip, AudioClip = AudioClip.Create(clip.name, 1) };
            }
            var shell = Prefab(name + "_shell").AddComponent<TankProjectile>();
            shell.Speed = 20;
            root.AddComponent<ProjectileLauncher>().ProjectilePrefab = shell.gameObject;
            var trail = root.AddComponent<TrailComponent>();
            trail.Material = Material(name + "_trail");
            trail.TrailWidth = 0.5f;
            var wreck = new GameObject(name + "_wreck") { tag = "Wreck" };
            wreck.transform.parent = root.transform;
            wreck.AddComponent<MeshRenderer>().sharedMaterial = Material(name + "_wreck");
            var damage = new GameObject(name + "_damage") { tag = "DamageEffect" };
            damage.transform.parent = root.transform;
            var smoke = damage.AddComponent<DamageSmoke>();
            smoke.SmokeLow = Effect("smoke_low");
            smoke.SmokeHigh = Effect("smoke_high");
            smoke.StunEffect = Effect("stun");
            smoke.Explosion = Effect("explosion");
            return root;
        }

        /// <summary>
        /// Gives the object a blank mesh and a material of the name, as a mesh asset's object has.
        /// </summary>
        public static GameObject WithMesh(GameObject owner, string name)
        {
            owner.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            owner.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
            return owner;
        }

        /// <summary>
        /// A blank particle effect.
        /// </summary>
        public static GameObject Effect(string name)
        {
            var effect = Prefab(name);
            effect.AddComponent<ParticleSystem>();
            return effect;
        }
    }
}
