/*
 * Carries one request: the caller fills url, method and postData, and MessageQueue fills result or
 * error and status.
 */
using System.Net;

namespace GalsaNia.BW.Game.Core.Network
{
    public class ProtoMessage
    {
        public string postData;
        public string method;
        public string url;
        public string result;
        public string error;
        public int requestId;
        public WebExceptionStatus status;
        public int tries;
    }
}
