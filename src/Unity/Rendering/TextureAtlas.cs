/*
 * Collects distinct textures, then Pack merges them into one mipmapped atlas texture. For each
 * texture it records an index, a UV region and the original pixel size. Find maps a texture to the
 * index used by GetRegion, GetSize and GetRatio. These lookups work only after Pack, and textures
 * added later have no entry until Pack runs again.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Rendering
{
    public class TextureAtlas
    {
        private Texture2D _atlas;
        private List<Vector2> _sizes;
        private List<Rect> _regions;
        private readonly HashSet<Texture2D> _textures;
        private Dictionary<Texture2D, int> _entries;

        public TextureAtlas()
        {
            _textures = new HashSet<Texture2D>();
        }

        public void Add(Texture2D texture)
        {
            // The set ignores a texture that was already added.
            _textures.Add(texture);
        }

        public void Pack()
        {
            var tex2Ds = _textures.ToArray();

            var atlas = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            // PackTextures resizes the 1x1 texture to fit all the inputs, with 2 pixels of
            // padding. It returns normalized UV rectangles in the same order as the array.
            var regions = atlas.PackTextures(tex2Ds, 2);

            // The copy is created with mipmaps, which the packing texture was created without.
            _atlas = new Texture2D(atlas.width, atlas.height, TextureFormat.ARGB32, true);
            _atlas.SetPixels(atlas.GetPixels());
            _atlas.Apply();
            _atlas.filterMode = FilterMode.Bilinear;
            _regions = new List<Rect>(regions);

            _sizes = new List<Vector2>(tex2Ds.Length);
            _entries = new Dictionary<Texture2D, int>();

            for (var i = 0; i < tex2Ds.Length; i++)
            {
                // Each index is the texture's position in the packed array, so it lines up with
                // its region.
                _entries[tex2Ds[i]] = i;
                _sizes.Add(new Vector2(tex2Ds[i].width, tex2Ds[i].height));
            }
        }

        public int Find(Texture2D texture)
        {
            return _entries[texture];
        }

        public Rect GetRegion(int id)
        {
            return _regions[id];
        }

        public Texture AtlasTexture
        {
            get { return _atlas; }
        }

        public int Width
        {
            get { return _atlas.width; }
        }

        public int Height
        {
            get { return _atlas.height; }
        }

        public Vector2 GetSize(int id)
        {
            return _sizes[id];
        }

        internal float GetRatio(int id)
        {
            var size = _sizes[id];
            // Height over width. For example, a 256x128 texture gives 0.5.
            var ratio = size.y/size.x;
            return ratio;
        }
    }
}
