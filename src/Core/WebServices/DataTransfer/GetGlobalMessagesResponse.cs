/*
 * Response payload carrying the array of global messages returned for a request.
 */
using GalsaNia.BW.Game.Core.Messaging;

// ReSharper disable InconsistentNaming

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetGlobalMessagesResponse
    {
        public GlobalMessage[] messages { get; set; }
    }

}
