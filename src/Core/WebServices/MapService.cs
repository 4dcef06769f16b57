using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices
{
    /// <summary>
    ///  Service class for map-related RPCs.
    /// </summary>
    public class MapService : BaseService
    {
        /// <summary>
        /// One AsyncCall per RPC, typed by the response it receives. Callers read each outcome from
        /// the matching field.
        /// </summary>
        public readonly AsyncCall<UpdateMapResponse> updateMap;
        public readonly AsyncCall<GetMapDescriptorsResponse> getMapDescriptors;
        public readonly AsyncCall<GetMapRatingsResponse> getMapRatings;
        public readonly AsyncCall<SubmitMapRatingResponse> submitMapRating;
        public readonly AsyncCall<GetMapDataResponse> getMapData;
        public readonly AsyncCall<DeleteMapResponse> deleteMap;

        /// <summary>
        ///  Initializes a new instance of the <see cref="MapService"/> class.
        /// </summary>
        /// <param name="queue">Message queue to use for message delivery.</param>
        /// <param name="url">URL to the service.</param>
        public MapService(JsonRpcMessageQueue queue, string url)
            : base(queue, url)
        {
            // Each method name string must match the method the service at url exposes. A mismatch
            // breaks only that call.
            updateMap = new AsyncCall<UpdateMapResponse>("updateMap", url);
            getMapDescriptors = new AsyncCall<GetMapDescriptorsResponse>("getMapDescriptors", url);
            getMapData = new AsyncCall<GetMapDataResponse>("getMapData", url);
            deleteMap = new AsyncCall<DeleteMapResponse>("deleteMap", url);
            getMapRatings = new AsyncCall<GetMapRatingsResponse>("getMapRatings", url);
            submitMapRating = new AsyncCall<SubmitMapRatingResponse>("submitMapRating", url);
        }

        #region Maps
        /// <summary>
        ///  Update an existing map in the online database.
        /// </summary>
        /// <param name="mapDescriptor">Map descriptor holding new information for map in database.</param>
        /// <param name="mapData">New map data, packed before sending.</param>
        public void UpdateMap(OnlineMapDescriptor mapDescriptor, IGraphSerializer mapData)
        {
            UpdateMapRequest req = new UpdateMapRequest();
            req.mapDescriptor = mapDescriptor;

            // Map data is packed and base64-encoded, so it travels as a string inside the JSON
            // request.
            req.mapData = ResourceManager.PackBase64(mapData);
            CallJsonRpc(updateMap, req);
        }

        /// <summary>
        ///  Gets a list of map descriptors of all the maps.
        /// </summary>
        public void GetMapDescriptors()
        {
            // These methods return nothing. The result comes back through getMapDescriptors and
            // the other call fields, not as a return value.
            GetMapDescriptorsRequest req = new GetMapDescriptorsRequest();
            CallJsonRpc(getMapDescriptors, req);
        }

        /// <summary>
        ///  Gets data for a specific map, packed and encoded to base64.
        /// </summary>
        /// <param name="id">Map id in the database.</param>
        public void GetMapData(int id)
        {
            GetMapDataRequest req = new GetMapDataRequest();
            // The id is the map's database id, as returned in its descriptor. It is not a local
            // index.
            req.id = id;
            CallJsonRpc(getMapData, req);
        }

        /// <summary>
        ///  Deletes a map from the database.
        /// </summary>
        /// <param name="id">Map id in the database.</param>
        public void DeleteMap(int id)
        {
            DeleteMapRequest req = new DeleteMapRequest();
            req.id = id;
            CallJsonRpc(deleteMap, req);
        }
        #endregion

        #region Ratings, Comments

        /// <summary>
        ///  Gets the ratings and comments for a map.
        /// </summary>
        /// <param name="id">Map id in the database.</param>
        public void GetMapRatings(int id)
        {
            GetMapRatingsRequest req = new GetMapRatingsRequest();
            req.id = id;
            CallJsonRpc(getMapRatings, req);
        }

        /// <summary>
        ///  Submits a rating to the online database.
        /// </summary>
        /// <param name="id">Map id in the database.</param>
        /// <param name="comment">Comment added to the map.</param>
        /// <param name="rating">Rating for the map.</param>
        /// <param name="revision">Revision of the map.</param>
        public void SubmitMapRating(int id, string comment, int rating, int revision)
        {
            // The rating and comment are tied to the given map revision, so the revision must be
            // passed along with the id.
            SubmitMapRatingRequest req = new SubmitMapRatingRequest();
            req.id = id;
            req.rating = rating;
            req.comment = comment;
            req.revision = revision;
            CallJsonRpc(submitMapRating, req);
        }

        #endregion
    }
}
