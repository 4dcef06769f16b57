/*
 * Request and reply shapes for fetching orders: a turn ID in, an OnlineGameOrder array out.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetOrdersRequest
    {
        public int turnId;   
    }

    public class GetOrdersResponse
    {
        public OnlineGameOrder[] orders;
    }
}
