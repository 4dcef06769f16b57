/*
 * Creates one client per remote service, all sending through a single shared JSON-RPC message
 * queue. The API base address comes from BW_API_URL and the portal address from BW_PORTAL_URL,
 * each falling back to a built-in default when the variable is unset.
 */
using GalsaNia.BW.Game.Core.Network;

namespace GalsaNia.BW.Game.Core.WebServices
{
    public class RemoteServices
    {
        public PlayerService PlayerService { get; private set; }
        public GameService GameService { get; private set; }
        public AchievementService AchievementService { get; private set; }
        public LeagueService LeagueService { get; private set; }
        public PortalService PortalService { get; private set; }
        public MapService MapService { get; private set; }
		private JsonRpcMessageQueue queue;

        public RemoteServices()
        {
            string baseUrl = System.Environment.GetEnvironmentVariable("BW_PORTAL_URL") ?? "https://secure.portal.example/portalapi";

            string apiBaseUrl = System.Environment.GetEnvironmentVariable("BW_API_URL") ?? "http://203.0.113.10/api/";

            this.queue = new JsonRpcMessageQueue();
            // Endpoint names are appended directly, so the API base must end with a slash; the
            // portal service takes its base as is.
            PlayerService = new PlayerService(queue, apiBaseUrl + "userservice.php");
            GameService = new GameService(queue, apiBaseUrl + "gameservice.php");
            AchievementService = new AchievementService(queue, apiBaseUrl + "achievementservice.php");
            LeagueService = new LeagueService(queue, apiBaseUrl + "leagueservice.php");
            PortalService = new PortalService(queue, baseUrl);
            MapService = new MapService(queue, apiBaseUrl + "mapservice.php");
        }

        public void Update()
        {
            // One call updates the queue shared by all six services.
            queue.Update();
        }
    }
}
