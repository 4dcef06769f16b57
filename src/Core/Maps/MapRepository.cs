/*
 * Keeps the catalogue of playable maps and delivers map data on request. Local .bwd descriptors,
 * each with an optional .bwm data file beside it, are read from disk into per-classification lists
 * and a data cache. Custom and challenge descriptors come from the online MapService, whose
 * callback replaces those two lists and raises OnMapsRefreshed. GetMapDataByGuid only queues a
 * request; Update, called repeatedly, answers it from the cache or starts at most one online
 * download at a time, tracked by _currentMapDataRequestGuid. It also converts descriptors to and
 * from serializer graphs and translates map description tokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Maps
{
    public class MapRepository : ITranslationProvider
    {
        public delegate void MapRatingsLoadedDelegate(MapRating[] ratings);
        
        /// <summary>
        /// Guid of the map whose data is being downloaded, or Guid.Empty when none is. The data
        /// response carries no guid, so this is how getMapData_onComplete knows which queued
        /// requests to fill.
        /// </summary>
        private Guid _currentMapDataRequestGuid = Guid.Empty;

        /// <summary>
        /// Custom and CustomChallenge lists are replaced wholesale on each online refresh; other
        /// classifications only grow through LoadMaps.
        /// </summary>
        private Dictionary<MapClassification, List<MapDescriptor>> _availableMaps;
        /// <summary>
        /// Holds only data read from local .bwm files, keyed by the descriptor's Uid; downloaded
        /// data is not added here.
        /// </summary>
        private Dictionary<Guid, MapData> _mapDataCache;
        /// <summary>
        /// Requests wait here until their own update() returns true in Update; several may share
        /// one guid.
        /// </summary>
        private List<MapDataRequest> _mapDataRequestQueue;
        private ResourceManager _resources;
        private MapService _mapService;
        /// <summary>
        /// Filled by both local loading and online refreshes and never emptied, so it can hold
        /// descriptors that are no longer in any list. Translate looks maps up here.
        /// </summary>
        private Dictionary<Guid, MapDescriptor> _mapDescriptorsByGuid;

        public event EventHandler<MapRefreshEventArgs> OnMapsRefreshed;

        public MapRepository(ResourceManager resourceManager, MapService mapService)
        {
            _resources = resourceManager;
            _availableMaps = new Dictionary<MapClassification, List<MapDescriptor>>();
            _mapDataCache = new Dictionary<Guid, MapData>();
            _mapDataRequestQueue = new List<MapDataRequest>();
            _mapService = mapService;

            // Results of service calls come back through these handlers rather than as return
            // values.
            mapService.getMapDescriptors.onComplete += getMapDescriptors_onComplete;

            mapService.getMapData.onComplete += getMapData_onComplete;
            mapService.getMapData.onError += getMapData_onError;

            _mapDescriptorsByGuid = new Dictionary<Guid, MapDescriptor>();
        }

        /// <summary>
        /// Both online lists are recreated before filling, so descriptors from a previous refresh
        /// are dropped. A descriptor of any other online type is still indexed by guid but appears
        /// in neither list.
        /// </summary>
        void getMapDescriptors_onComplete(GetMapDescriptorsResponse response)
        {
            _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.Custom]
                = new  List<MapDescriptor>();
            _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.CustomChallenge]
                    = new List<MapDescriptor>();
            foreach (OnlineMapDescriptor descriptor in response.descriptors)
            {
                var descriptorItem = new MapDescriptor(descriptor);
                if (descriptor.mapType == OnlineMapType.Multiplayer)
                {
                    _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.Custom].Add(descriptorItem);
                }
                else if (descriptor.mapType == OnlineMapType.Challenge)
                {
                    _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.CustomChallenge].Add(descriptorItem);
                }

                MapDescriptor mapDescriptor = descriptorItem;
                // The uid text must be a valid Guid string; otherwise the Guid constructor throws
                // and the rest of the response is not processed.
                _mapDescriptorsByGuid[new Guid(descriptor.uid)] = mapDescriptor;
            }

            if (OnMapsRefreshed != null)
            {
                // Raised once per classification, so each listener is called twice per refresh.
                OnMapsRefreshed(this, new MapRefreshEventArgs(GalsaNia.BW.Game.Core.Maps.MapClassification.Custom,
                                                              _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.Custom]));
                OnMapsRefreshed(this,
                                new MapRefreshEventArgs(GalsaNia.BW.Game.Core.Maps.MapClassification.CustomChallenge,
                                                        _availableMaps[GalsaNia.BW.Game.Core.Maps.MapClassification.CustomChallenge]));
            }
        }

        /// <summary>
        /// Every queued request for the in-flight guid receives the same MapData object, unpacked
        /// from the base64 payload. Clearing the guid afterwards lets the next Update start another
        /// download.
        /// </summary>
        void getMapData_onComplete(GetMapDataResponse response)
        {
            var Data = new MapData();
            Data.Data = ResourceManager.UnpackBase64(response.data, "battleworldsmap");
            _mapDataRequestQueue.Where(request => request.Guid == _currentMapDataRequestGuid).ToList().
                ForEach(request => request.Data = Data);
            _currentMapDataRequestGuid = Guid.Empty;
        }

        /// <summary>
        /// Only clears the in-flight guid. The affected requests stay queued, so the next Update
        /// can start the download again for the first uncached request.
        /// </summary>
        void getMapData_onError(JsonRpcError e)
        {
            _currentMapDataRequestGuid = Guid.Empty;
        }

        public void RefreshCustomMapRepository()
        {
            _mapService.GetMapDescriptors();
        }

        /// <summary>
        /// Does nothing for a missing directory. Files are searched recursively, and a descriptor
        /// that fails to load is logged and skipped so the remaining files still load. The list is
        /// not cleared first, so loading the same directory twice lists each map twice.
        /// </summary>
        public void LoadMaps(string directory, MapClassification classification)
        {
            if (!Directory.Exists(directory))
                return;

            if(!_availableMaps.ContainsKey(classification))
                _availableMaps.Add(classification, new List<MapDescriptor>());

            var files = Directory.GetFiles(directory, "*.bwd", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                try
                {
                    var descriptor = loadMapDescriptor(file, directory);
                    if(descriptor!=null)
                    {
                        _availableMaps[classification].Add(descriptor);
                        _mapDescriptorsByGuid[descriptor.Uid]=descriptor;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Error Loading map "+file+":"+Environment.NewLine+e.Message, LogLevel.Error);
                } 
                
            }
        }

        /// <summary>
        /// For the two online classifications the event comes later from
        /// getMapDescriptors_onComplete. For others it is raised immediately, and not at all for a
        /// classification never loaded.
        /// </summary>
        public void GetMaps(MapClassification classifaction)
        {
            if (classifaction == MapClassification.Custom || classifaction == MapClassification.CustomChallenge)
            {
                RefreshCustomMapRepository();
                return;
            }
            if (_availableMaps.ContainsKey(classifaction) && OnMapsRefreshed != null)
                OnMapsRefreshed(this, new MapRefreshEventArgs(classifaction, _availableMaps[classifaction]));
        }

        /// <summary>
        /// Searches the classification lists rather than _mapDescriptorsByGuid, so only currently
        /// listed maps are found; the first match wins.
        /// </summary>
        public MapDescriptor GetMapByGuid(Guid guid)
        {
            if (guid == Guid.Empty)
                return null;

            foreach (var list in _availableMaps.Values)
            {
                foreach (var mapDescriptor in list)
                {
                    if (mapDescriptor.Uid == guid)
                        return mapDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Only queues the request; nothing is loaded until Update runs. A null callback or empty
        /// guid is ignored without notice.
        /// </summary>
        public void GetMapDataByGuid(Guid guid, MapDataRequest.MapDataLoadedDelegate onLoaded)
        {
            if (onLoaded == null || guid == Guid.Empty)
                return;
            Logger.Log("Load map with guid " + guid, LogLevel.Log);

            _mapDataRequestQueue.Add(new MapDataRequest(guid, onLoaded));
        }

        /// <summary>
        /// The data file shares the descriptor's name and folder but has a .bwm extension, e.g.
        /// maps/forest.bwd pairs with maps/forest.bwm. When present, its data is cached under the
        /// descriptor's Uid, so Update serves later requests for that map without the service.
        /// </summary>
        private MapDescriptor loadMapDescriptor(string filename, string basePath)
        {
            string filecontent = _resources.GetFileContents(filename);
            MapDescriptor resource = MapDescriptorFromString(filecontent, basePath);

            const string dataExtension = ".bwm";
            string datafile = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar +
                              Path.GetFileNameWithoutExtension(filename) + dataExtension;

            if (File.Exists(datafile))
            {
                string datastring = _resources.GetFileContents(datafile);
                var mapData = new MapData();
                mapData.Name = Path.GetFileNameWithoutExtension(datafile);
                mapData.Filename = filename;
                mapData.Data = _resources.GetDataAsSerializer(datastring, "battleworldsmap");
                _mapDataCache[resource.Uid] = mapData;
            }

            return resource;
        }

        public MapDescriptor MapDescriptorFromString(string descriptorData, string basePath)
        {
            IGraphSerializer serializer = _resources.GetDataAsSerializer(descriptorData, "battleworldsmapdescriptor");
            return MapDescriptorFromSerializer(basePath, serializer);
        }

        /// <summary>
        /// Every node is optional and leaves its property untouched when absent, except Tags, which
        /// becomes an empty array, and PreviewImage, set to empty when there is no usable
        /// thumbnail. id and creator go through int.Parse and size through Enum.Parse, so malformed
        /// text throws instead of being skipped.
        /// </summary>
        public MapDescriptor MapDescriptorFromSerializer(string basePath, IGraphSerializer serializer)
        {
            var idNode = serializer.GetChildNode("id");
            var nameNode = serializer.GetChildNode("displayName");
            var playersNode = serializer.GetChildNode("players");
            var sizeNode = serializer.GetChildNode("size");
            var descriptionNode = serializer.GetChildNode("description");
            var thumbnailNode = serializer.GetChildNode("previewImage");
            var tagsNode = serializer.GetChildNode("tags");
            var uidNode = serializer.GetChildNode("uid");
            var creatorNode = serializer.GetChildNode("creator");
            var overrideDescriptionsNode = serializer.GetChildNode("overrideDescriptions");

            var result = new MapDescriptor();
            if (idNode != null)
                result.MapId = int.Parse(idNode.Text.Trim());
            if (nameNode != null)
                result.DisplayName = nameNode.Text.Trim();
            if (playersNode != null)
                result.Players = LoadPlayers(playersNode);
            if (sizeNode != null)
                result.Size = (MapDescriptor.MapSize)Enum.Parse(typeof (MapDescriptor.MapSize), sizeNode.Text.Trim());
            if (descriptionNode != null)
                result.Description = descriptionNode.Text.Trim();
            if (creatorNode != null)
                result.Creator = int.Parse(creatorNode.Text);
            if (thumbnailNode != null && thumbnailNode.Text.Trim() != string.Empty && basePath != null)
            {
                string thumbnailType = thumbnailNode.GetAttribute<string>("src", "local");
                if (thumbnailType == "local")
                    result.PreviewImage = "file://" +
                                                   Path.Combine(basePath, thumbnailNode.Text.Trim());
            }
            else
            {
                result.PreviewImage = string.Empty;
            }
            if (overrideDescriptionsNode != null)
            {
                foreach (var overrideDescriptionNode in overrideDescriptionsNode.GetChildNodes("overrideDescription"))
                {
                    result.SetOverrideDescription(overrideDescriptionNode.GetAttribute("language", ""), overrideDescriptionNode.GetAttribute("text", ""));
                }
            }
            if (uidNode != null)
            {
                result.Uid = new Guid(uidNode.Text.Trim());
            }
            var tags = new List<string>();
            if (tagsNode != null)
            {
                foreach (var tagNode in serializer.GetChildNode("tags").GetChildNodes("tag"))
                {
                    tags.Add(tagNode.Text.Trim());
                }
            }

            result.Tags = tags.ToArray();
            return result;
        }

        /// <summary>
        /// Two formats are accepted: plain text holding a player count, or one player child node
        /// per player with attributes and ally children.
        /// </summary>
        private static PlayerDescriptor[] LoadPlayers(IGraphSerializer playersNode)
        {
            var descriptors = new List<PlayerDescriptor>();

            if (playersNode.GetChildNodes("player").Count() <= 0)
            {
                int numberOfPlayers;
                if (!int.TryParse(playersNode.Text.Trim(), out numberOfPlayers))
                    return new PlayerDescriptor[0];

                // For a count of 3 this yields teams 1, 2 and 3 with factions telit, yerla and
                // lumati; the first is LocalHuman and the others LocalAI. Players past the fourth
                // get no faction, and no allied teams are set.
                for (var i = 0; i < numberOfPlayers; i++)
                {
                    var playerDescriptor = new PlayerDescriptor();
                    playerDescriptor.Team = i+1;
                    switch (i)
                    {
                        case 0:
                            playerDescriptor.Faction = "telit";
                            break;
                        case 1:
                            playerDescriptor.Faction = "yerla";
                            break;
                        case 2:
                            playerDescriptor.Faction = "lumati";
                            break;
                        case 3:
                            playerDescriptor.Faction = "residents";
                            break;
                        default:
                            break;
                    }
                    playerDescriptor.PlayerType =  i == 0 ? PlayerType.LocalHuman : PlayerType.LocalAI;
                    descriptors.Add(playerDescriptor);
                }
            }
            else
            {
                // Missing attributes default to team 0, an empty faction and LocalHuman.
                foreach (var playerNode in playersNode.GetChildNodes("player"))
                {
                    var playerDescription = new PlayerDescriptor();
                    playerDescription.Team = playerNode.GetAttribute<int>("team", 0);
                    playerDescription.Faction = playerNode.GetAttribute("faction", "");
                    playerDescription.PlayerType = playerNode.GetAttribute<PlayerType>("type", PlayerType.LocalHuman);
                    var alliedTeamsDescription = new List<int>();
                    foreach (var alliedPlayerNode in playerNode.GetChildNodes("ally"))
                    {
                        alliedTeamsDescription.Add(alliedPlayerNode.GetAttribute<int>("team", 0));
                    }
                    playerDescription.AlliedTeams = alliedTeamsDescription.ToArray();
                    descriptors.Add(playerDescription);
                }
            }

            return descriptors.ToArray();
        }

        /// <summary>
        /// Writes id, creator, players, size, uid, tags and overrideDescriptions unconditionally,
        /// and the text nodes only when set. Players are always written in the per-player form, so
        /// reading the result back takes that branch of LoadPlayers.
        /// </summary>
        public IGraphSerializer MapDescriptorToSerializer(MapDescriptor subject)
        {
            IGraphSerializer serializer = _resources.GetSerializer("battleworldsmapdescriptor");

            serializer.CreateChildNode("id").Text = subject.MapId.ToString(CultureInfo.InvariantCulture);

            serializer.CreateChildNode("creator").Text = subject.Creator.ToString(CultureInfo.InvariantCulture);
            if (subject.DisplayName != null)
                serializer.CreateChildNode("displayName").Text = subject.DisplayName;

            SavePlayers(serializer.CreateChildNode("players"), subject.Players);

            serializer.CreateChildNode("size").Text = subject.Size.ToString();
            if (subject.Description != null)
                serializer.CreateChildNode("description").Text = subject.Description;
            if (subject.PreviewImage != null)
            {
                serializer.CreateChildNode("previewImage").Text = Path.GetFileName(
                                                                                              subject.PreviewImage.
                                                                                                  ToUpperInvariant().
                                                                                                  StartsWith("FILE://")
                                                                                                  ?
                                                                                                      subject.
                                                                                                          PreviewImage.
                                                                                                          Substring(
                                                                                                              7)
                                                                                                  : subject.
                                                                                                        PreviewImage);
                serializer.GetChildNode("previewImage").SetAttribute("src", "local");
            }

            serializer.CreateChildNode("uid").Text = subject.Uid.ToString();

            var tagsNode = serializer.CreateChildNode("tags");
            foreach (var tag in subject.Tags)
            {
                tagsNode.CreateChildNode("tag").Text = tag;
            }

            var overrideDescriptionsNode = serializer.CreateChildNode("overrideDescriptions");
            foreach (var overrideDescriptionKey in subject.GetOverrideDescriptionsLanguages())
            {

                var overrideDescriptionNode = overrideDescriptionsNode.CreateChildNode("overrideDescription");
                overrideDescriptionNode.SetAttribute("language", overrideDescriptionKey);
                overrideDescriptionNode.SetAttribute("text", subject.GetOverrideDescription(overrideDescriptionKey));
            }

            return serializer;
        }

        /// <summary>
        /// Ally children are written only for a non-empty AlliedTeams array.
        /// </summary>
        private void SavePlayers(IGraphSerializer playersNode, PlayerDescriptor[] playerDescriptors)
        {
            foreach (var playerDescriptor in playerDescriptors)
            {
                var playerNode = playersNode.CreateChildNode("player");
                playerNode.SetAttribute("team", playerDescriptor.Team);
                playerNode.SetAttribute("faction", playerDescriptor.Faction);
                playerNode.SetAttribute("type", playerDescriptor.PlayerType);

                if (playerDescriptor.AlliedTeams != null && playerDescriptor.AlliedTeams.Any())
                {
                    foreach (var alliedTeam in playerDescriptor.AlliedTeams)
                    {
                        playerNode.CreateChildNode("ally").SetAttribute("team", alliedTeam);
                    }
                }
            }
        }

        /// <summary>
        /// Runs over the whole queue. Cached data is handed over at once. The first uncached
        /// request found while no download is in flight starts one, which blocks further downloads
        /// until a callback clears the guid. A request whose map is unknown is logged again on
        /// every call. Finished requests are removed afterwards, as decided by each request's
        /// update().
        /// </summary>
        internal void Update()
        {
            foreach (MapDataRequest request in _mapDataRequestQueue)
            {
                if (_mapDataCache.ContainsKey(request.Guid))
                {
                    request.Data = _mapDataCache[request.Guid];
                    Logger.Log("Get MapData with id " + request.Guid, LogLevel.Log);
                }
                else if(_currentMapDataRequestGuid == Guid.Empty)
                {
                    MapDescriptor mapDescriptor = GetMapByGuid(request.Guid);
                    if (mapDescriptor != null)
                    {
                        Logger.Log("Get MapData with id " + mapDescriptor.MapId, LogLevel.Log);
                        _mapService.GetMapData(mapDescriptor.MapId);
                        _currentMapDataRequestGuid = request.Guid;
                    }
                    else
                    {
                        Logger.Log("Map Descriptor not found", LogLevel.Log);
                    }
                    
                }
            }

            _mapDataRequestQueue.RemoveAll(request => request.update());
        }

        #region ITranslationProvider Members

        /// <summary>
        /// Tokens are a 36-character hyphenated Guid followed by a suffix, e.g. the map's guid then
        /// "_description". A token too short or not starting with a guid returns null, as does an
        /// unknown map or suffix.
        /// </summary>
        public string Translate(string token, string language, string fallbackLanguage)
        {
            Guid mapGuid;

            try
            {
                mapGuid = new Guid(token.Substring(0, 36));
            }
            catch
            {
                return null;
            }

            if (!_mapDescriptorsByGuid.ContainsKey(mapGuid))
                return null;

            switch (token.Substring(36))
            {
                case "_description":
                    return GetDescription(mapGuid, language, fallbackLanguage);
            }

            return null;
        }

        /// <summary>
        /// Falls back from the requested language's override to the fallback language's override,
        /// and finally to the plain Description.
        /// </summary>
        private string GetDescription(Guid map, string language, string fallbackLanguage)
        {
            //try to get language
            MapDescriptor mapDescriptor = _mapDescriptorsByGuid[map];
            return mapDescriptor.GetOverrideDescription(language) ??
                   mapDescriptor.GetOverrideDescription(fallbackLanguage) ?? mapDescriptor.Description;
        }

        #endregion
    }
}
