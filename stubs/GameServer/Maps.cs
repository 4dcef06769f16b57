// The stand-in's map service: uploaded custom maps, their packed data handed back unchanged, and
// their ratings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class StandInServer
    {
        private class CustomMap
        {
            public int Id, Revision;
            public JsonObject Descriptor;
            public string Data;
            public readonly Dictionary<int, (int rating, string comment, int revision)> Ratings = new Dictionary<int, (int, string, int)>();
        }

        private readonly List<CustomMap> _maps = new List<CustomMap>();

        private CustomMap MapById(int id)
        {
            return _maps.FirstOrDefault(m => m.Id == id) ?? throw new RpcError(404, "no map " + id);
        }

        private JsonNode CallMaps(string method, JsonArray p, User session)
        {
            switch (method)
            {
                case "updateMap":
                    var descriptor = (JsonObject)p[0]["mapDescriptor"].DeepClone();
                    var map = _maps.FirstOrDefault(m => (string)m.Descriptor["uid"] == (string)descriptor["uid"]);
                    if (map == null)
                        _maps.Add(map = new CustomMap { Id = _nextId++ });
                    else if ((int)map.Descriptor["ownerId"] != SignedIn(session).Id)
                        return new JsonObject { ["success"] = false };
                    map.Revision++;
                    map.Data = (string)p[0]["mapData"];
                    map.Descriptor = descriptor;
                    descriptor["mapId"] = map.Id;
                    descriptor["ownerId"] = SignedIn(session).Id;
                    descriptor["revision"] = map.Revision;
                    return new JsonObject { ["success"] = true };
                case "getMapDescriptors":
                    foreach (var each in _maps)
                        each.Descriptor["avgRating"] = each.Ratings.Count == 0 ? 0.0 : each.Ratings.Values.Average(r => r.rating);
                    return new JsonObject { ["descriptors"] = new JsonArray(_maps.Select(m => m.Descriptor.DeepClone()).ToArray()) };
                case "getMapData":
                    return new JsonObject { ["data"] = MapById((int)p[0]["id"]).Data };
                case "deleteMap":
                    var deleted = MapById((int)p[0]["id"]);
                    bool owner = (int)deleted.Descriptor["ownerId"] == SignedIn(session).Id;
                    if (owner)
                        _maps.Remove(deleted);
                    return new JsonObject { ["success"] = owner };
                case "getMapRatings":
                    var rated = MapById((int)p[0]["id"]);
                    return new JsonObject
                    {
                        ["ratings"] = new JsonArray(rated.Ratings.Select(r => (JsonNode)new JsonObject
                        {
                            ["user"] = ToJson(UserById(r.Key)), ["map_id"] = rated.Id, ["rating"] = r.Value.rating,
                            ["comment"] = r.Value.comment, ["revision"] = r.Value.revision
                        }).ToArray())
                    };
                case "submitMapRating":
                    MapById((int)p[0]["id"]).Ratings[SignedIn(session).Id] = ((int)p[0]["rating"], (string)p[0]["comment"], (int)p[0]["revision"]);
                    return new JsonObject { ["result"] = true };
                default:
                    return CallGames(method, p, session);
            }
        }
    }
}
