/*
 * Wraps the portal's access-token endpoint: the constructor builds the call object for url plus
 * "/accesstoken", and GetAccessToken sends the login and client values through the base class's
 * Call.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices
{
    public class PortalService : BaseService
    {
        public PlainAsyncCall<GetAccessTokenResponse> getAccessToken;

        public PortalService(JsonRpcMessageQueue queue, string url)
            : base(queue, url)
        {
            getAccessToken = new PlainAsyncCall<GetAccessTokenResponse>(url + "/accesstoken");
        }

        public void GetAccessToken(string username, string password)
        {
            // The username is sent under the key "email", next to the password and the client
            // identity and credential values.
            Call(getAccessToken, new Dictionary<string, string>{
                { "email", username },
                { "password", password},
                { "identity", "<client-identity>"},
                { "credential", "<client-credential>"}
            });
        }
    }
}
