/*
 * Exposes league operations as JSON-RPC calls against one service URL. Each operation owns an
 * AsyncCall, created in the constructor with its remote method name. Each public method wraps its
 * arguments in an object array and passes it, with the matching AsyncCall, to the inherited
 * CallJsonRpc. The methods return nothing, so the public AsyncCall fields are the only
 * per-operation handles a caller can reach.
 */
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices
{
    public class LeagueService : BaseService
    {
        /// <summary>
        /// Each field is bound to one remote method name and typed by that method's response body.
        /// </summary>
        public AsyncCall<GetLeaguesResponse> getLeagues;
        public AsyncCall<GetMyLeaguesResponse> getMyLeagues;
        public AsyncCall<LeaveLeagueResponse> leaveLeague;
        public AsyncCall<JoinLeagueResponse> joinLeague;
        public AsyncCall<CreateLeagueResponse> createLeague;
        public AsyncCall<GetLeagueDetailsResponse> getLeagueDetails;

        /// <summary>
        /// queue and url go to the base class; url is also handed to every AsyncCall so all six
        /// target the same endpoint.
        /// </summary>
        public LeagueService(JsonRpcMessageQueue queue, string url)
            : base(queue, url)
        {
            getLeagues = new AsyncCall<GetLeaguesResponse>("getLeagues", url);
            getMyLeagues = new AsyncCall<GetMyLeaguesResponse>("getMyLeagues", url);
            leaveLeague = new AsyncCall<LeaveLeagueResponse>("leaveLeague", url);
            joinLeague = new AsyncCall<JoinLeagueResponse>("joinLeague", url);
            createLeague = new AsyncCall<CreateLeagueResponse>("createLeague", url);
            getLeagueDetails = new AsyncCall<GetLeagueDetailsResponse>("getLeagueDetails", url);
        }

        public void GetLeagues()
        {
            // Sends an empty request object, so params is a one-element array holding it.
            CallJsonRpc(getLeagues, new object[]{new GetLeaguesRequest()});
        }

        public void GetMyLeagues(int user_id)
        {
            // Unlike the other calls, this sends the bare user id as the single parameter rather
            // than a request object.
            CallJsonRpc(getMyLeagues, new object []{user_id});
        }

        public void LeaveLeague(int user_id, int league_id)
        {
            CallJsonRpc(leaveLeague, new object[] { new LeaveLeagueRequest { user_id = user_id, league_id = league_id} });
        }

        public void JoinLeague(int user_id, int league_id, string password)
        {
            // The password is sent as given, inside the request object alongside the two ids.
            CallJsonRpc(joinLeague, new object[] { new JoinLeagueRequest {user_id = user_id, league_id = league_id, password = password}});
        }

        public void CreateLeague(string name, string image, string password)
        {
            CallJsonRpc(createLeague, new object[] { new CreateLeagueRequest { name = name, image = image, password = password } });
        }

        public void GetLeagueDetails(int league_id)
        {
            // Only league_id is set on the request; it is the sole argument the remote method
            // receives.
            CallJsonRpc(getLeagueDetails, new object[] { new GetLeagueDetailsRequest() { league_id = league_id }});
        }
    }
}
