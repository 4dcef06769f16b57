/*
 * Animates a cloud texture for a Projector on the same object. Every frame it regenerates a 16x16
 * alpha map from two Perlin noise layers, one scrolling along x and one along y. It then pushes
 * that texture and Scale to the projector's material.
 */
using UnityEngine;
namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Light/Cookie Clouds")]
    public class CookieClouds  : MonoBehaviour
    {
        private Texture2D _texture;
        private int _width = 16;
        private int _height = 16;
        /// <summary>
        /// Divisors for the noise coordinates: larger values sample the noise more slowly, giving
        /// bigger and softer cloud shapes.
        /// </summary>
        public float _resolution = 6.0f;
        public float _resolution2 = 6.0f;
        public float Speed = 1.0f;
        public float Scale = 0.5f;
        private float timer;
        private float _offset;
        private float _strength;

        public void Start()
        {

        }

        public void Awake()
        {
            // Awake creates the texture before the first rebuild, and rebuild writes into it, so
            // it must exist first.
            _texture = new Texture2D (_width, _height, TextureFormat.Alpha8, false);
            rebuild ();
        }

        public void Update()
        {
            timer += Time.deltaTime;
            // _offset grows by Speed units per second and shifts both noise layers, which makes
            // the clouds drift.
            _offset += Time.deltaTime * Speed;
            _strength = ((Mathf.Sin(timer) + 1.0f) * 0.5f) ;
            rebuild ();

        }

        private void rebuild()
        {
            var projector = GetComponent<Projector> ();
            float a;

            for (var x = 0; x < _width; x++) {

                for (var y = 0; y < _height; y++) {
                    // The first layer scrolls along x. The second, weighted 0.2, scrolls along y,
                    // and 0.3 is added; noise values 0.5 and 0.5 give 0.5 + 0.3 + 0.1 = 0.9 alpha.
                    a = Mathf.PerlinNoise ((x + _offset) / _resolution, (y) / _resolution);
                    a = (a + 0.3f + 0.2f* (Mathf.PerlinNoise ((x) / _resolution2, (y + _offset) /_resolution2)));
                    _texture.SetPixel (x, y, new Color(1.0f,1.0f,1.0f,a));
                }
            }
            // Apply uploads the SetPixel changes; without it the projector would keep showing the
            // old pixels.
            _texture.Apply();
            // Looks up the projector each time and sets both material values, so a projector
            // material swapped at runtime still receives them.
            projector.material.SetFloat("_CloudScale", Scale);
            projector.material.SetTexture ("_MainTex", _texture);
        }

    }
}
