/*
 * Data assets describing a ground type's materials, field height, icon, soundscape name,
 * transition forcing and minimap colour, identified by MapID. The foliage subclass adds a foliage
 * material, a density and a size range (default 0.6 to 1.4).
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;


namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class VisualGround : ScriptableObject
    {
        public int MapID;
        public Material Material;
        public Material TransMaterial;
        public float FieldHeight;
        public Texture Icon;
        public string Soundscape;
        public bool ForceTransitions;
        public Color MinimapColor;
    }

    public class FoliageVisualGround : VisualGround
    {
        public Material FoliageMaterial;
        public int FoliageDensity = 20;
        public float FoliageMinSize = 0.6f;
        public float FoliageMaxSize = 1.4f;
    }
}
