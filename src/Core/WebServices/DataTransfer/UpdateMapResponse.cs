/*
 * Request and reply shapes for updating a map: an OnlineMapDescriptor and the map data as a string
 * in, a success flag out.
 */
using GalsaNia.BW.Game.Core.Model;
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class UpdateMapRequest
    {
        public OnlineMapDescriptor mapDescriptor {get; set;}
        public string mapData { get; set; }
    }

    public class UpdateMapResponse
    {
        public bool success { get; set; }
    }
}
