/*
 * Data for one street type, keyed by the id given to the constructor: name, link group, minimap
 * color, movement cost id and builder placement flag.
 */
namespace GalsaNia.BW.Game.Core.Grounds
{
    public class StreetDefinition
    {

        public StreetDefinition(int id)
        {
            StreetId = id;
        }

        public string Name { get; set; }

        public int StreetId { get; set; }

        public int LinkGroupId { get; set; }

        public uint MinimapColor { get; set; }

        public int MovecostID { get; set; }

        public bool BuilderPlaceable { get; set; }
    }
}
