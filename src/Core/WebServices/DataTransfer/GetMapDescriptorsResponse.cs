/*
 * Response payload holding the returned array of online map descriptors.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetMapDescriptorsResponse
    {
        public OnlineMapDescriptor[] descriptors;
    }
}
