/*
 * Request payload for fetching online map descriptors; it carries no parameters.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetMapDescriptorsRequest
    {
    }
}
