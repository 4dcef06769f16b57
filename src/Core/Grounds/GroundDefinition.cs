namespace GalsaNia.BW.Game.Core.Grounds
{
    /// <summary>
    /// Plain data record for one ground type; MapID is the key used by GroundDefinitions and the
    /// value stored in the map's ground layer.
    /// </summary>
    public class GroundDefinition
    {
        public string Name { get; set; }

        public int MapID { get; set; }

        public string TexturePath { get; set; }

        /// <summary>
        /// The kind of ground, such as "land" or "water".
        /// </summary>
        public string Type { get; set; }

        public int JamFactor { get; set; }

        public int MovecostID { get; set; }

        /// <summary>
        /// Packed as ARGB.
        /// </summary>
        public uint MinimapColor { get; set; }

        public float DustStrength { get; set; }

        /// <summary>
        /// The ground that replaces this one when it is damaged; -1 for none.
        /// </summary>
        public int DamageSuccessor { get; set; }

        public bool BuilderPlaceable { get; set; }
    }
}
