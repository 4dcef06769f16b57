/*
 * Loads campaign descriptors from .bwc files, tracks each node's unlocked and done flags, and
 * decides where the player goes after a mission or cutscene. Finishing a node marks it done and
 * unlocks the next node id in the same campaign, or node 1 of the follow-up campaign. It then
 * saves the profile and points the next scene at the campaign hub with those ids. Save and Load
 * write and restore only these progress flags, keyed by campaign and node id, so Load only affects
 * campaigns already read through LoadCampaigns. Mission ends arrive through the game's mission
 * event, which the constructor subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GalsaNia.BW.Game.Core.Gamestate;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Maps
{
    public class CampaignManager
    {
        /// <summary>
        /// Keyed by CampaignId. The first descriptor loaded for an id wins, and later ones are
        /// dropped.
        /// </summary>
        private Dictionary<int, CampaignDescriptor> _campaigns;
        private SaveGameManager _saveGames;
        private ResourceManager _resources;
        private MapRepository _mapRepository;
        private Translator _translator;
        private Game.GameInstance _game;
        private GameApplication _gameApp;

        public event EventHandler<CutsceneEventArgs> OnCutsceneCompleted;

        public CampaignManager(GameApplication app)
        {
            _resources = app.Resources;
            _mapRepository = app.MapRepository;
            _translator = app.I18n;
            _saveGames = app.SaveGameManager;
            _campaigns = new Dictionary<int, CampaignDescriptor>();
            _game = app.Game;
            _gameApp = app;
            _game.Mission.MissionEnded += new EventHandler<Missions.MissionEndEventArgs>(Mission_MissionEnded);
        }

        /// <summary>
        /// Acts only while both campaign and node ids are non-negative. A victory for team 1
        /// advances the campaign; anything else sends the player back to the same node. For
        /// example, winning node 3 of campaign 2 when node 4 exists gives "campaignID=2,nodeID=4".
        /// If there is no next node and no follow-up, the ids stay -1.
        /// </summary>
        void Mission_MissionEnded(object sender, Missions.MissionEndEventArgs e)
        {
            int campId = _gameApp.StateHandler.CampaignId;
            int nodeId = _gameApp.StateHandler.CampaignNodeId;
            if (campId >= 0 && nodeId >= 0)
            {
                int nextCampaignId;
                int nextNodeId;
                if (e.MissionEnd.IsTeamVictorious(1))
                    setNodeDone(campId, nodeId, out nextCampaignId, out nextNodeId);
                else
                {
                    nextCampaignId = campId;
                    nextNodeId = nodeId;
                }
                _gameApp.StateHandler.StartupInfo = new SceneStartupInfo()
                {
                    StartWindowName = "campaign_hub",
                    StartWindowParams = "campaignID=" + nextCampaignId + ",nodeID=" + nextNodeId
                };
            }
        }

        public void LoadCampaigns(string path)
        {
            // A missing directory leaves the dictionary unchanged rather than throwing.
            if (!Directory.Exists(path))
                return;

            string[] dirs = Directory.GetDirectories(path);
            foreach (string dirName in dirs)
            {
                // Every .bwc file in any depth below each top-level subdirectory is loaded, and
                // that subdirectory serves as the campaign's base path for its maps folder.
                string[] files = Directory.GetFiles(dirName, "*.bwc", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    CampaignDescriptor campaign = loadCampaign(file, dirName);
                    if (campaign != null)
                    {
                        if (!_campaigns.ContainsKey(campaign.CampaignId))
                            _campaigns.Add(campaign.CampaignId, campaign);
                    }
                }
            }
        }

        public IEnumerable<CampaignDescriptor> GetCampaigns()
        {
            return _campaigns.Values;
        }

        /// <summary>
        /// Subscribers are notified before progress changes. The current node is then marked done
        /// with no victory check, and the hub is opened on the next node.
        /// </summary>
        public void CutsceneDone(string cutsceneName)
        {
            if (OnCutsceneCompleted != null)
                OnCutsceneCompleted(this, new CutsceneEventArgs(cutsceneName));
            int campId = _gameApp.StateHandler.CampaignId;
            int nodeId = _gameApp.StateHandler.CampaignNodeId;
            int nextCampaignId;
            int nextNodeId;
            setNodeDone(campId, nodeId, out nextCampaignId, out nextNodeId);
            _gameApp.StateHandler.StartupInfo = new SceneStartupInfo()
            {
                StartWindowName = "campaign_hub",
                StartWindowParams = "campaignID=" + nextCampaignId + ",nodeID=" + nextNodeId
            };
        }

        /// <summary>
        /// A campaign counts as unlocked when any of its nodes is unlocked; an unknown id returns
        /// false.
        /// </summary>
        public bool IsCampaignUnlocked(int campaignId)
        {
            if (!_campaigns.ContainsKey(campaignId))
                return false;
            CampaignDescriptor cd = _campaigns[campaignId];
            foreach (CampaignNode cn in cd.Nodes.Values)
            {
                if (cn.Unlocked)
                    return true;
            }
            return false;
        }

        public bool IsNodeUnlocked(int campaignId, int nodeId)
        {
            CampaignNode node = getNode(campaignId, nodeId);
            return node == null ? false : node.Unlocked;
        }

        /// <summary>
        /// An unknown campaign or node is ignored. A successful unlock saves the profile
        /// immediately when a profile store exists.
        /// </summary>
        public void UnlockCampaignNode(int campaignId, int nodeId)
        {
            CampaignNode node = getNode(campaignId, nodeId);

            if (node != null)
            {
                node.Unlocked = true;
                if (GameApplication.Instance != null && GameApplication.Instance.Profiles != null)
                    GameApplication.Instance.Profiles.SaveProfile();
            }
        }

        /// <summary>
        /// Both outputs start at -1 and only change when a next node is found. The next node is
        /// always nodeId + 1, so node ids are expected to be consecutive. When that id is missing,
        /// a FollowUpId above zero leads to that campaign's node 1.
        /// </summary>
        private void setNodeDone(int campaignId, int nodeId, out int nextCampaignId, out int nextNodeId)
        {
            nextCampaignId = -1;
            nextNodeId = -1;
            CampaignNode node = getNode(campaignId, nodeId);
            if (node != null)
            {
                node.Done = true;
                CampaignNode nextNode = getNode(campaignId, nodeId + 1);
                if (nextNode != null)
                {
                    nextNode.Unlocked = true;
                    nextCampaignId = campaignId;
                    nextNodeId = nodeId + 1;
                }
                else
                {
                    if (_campaigns.ContainsKey(campaignId))
                    {
                        CampaignDescriptor campaign = _campaigns[campaignId];
                        if (campaign.FollowUpId > 0)
                        {
                            CampaignNode followUpNode = getNode(campaign.FollowUpId, 1);
                            if (followUpNode != null)
                            {
                                followUpNode.Unlocked = true;
                                nextCampaignId = campaign.FollowUpId;
                                nextNodeId = 1;
                            }
                        }
                    }
                }
                if (GameApplication.Instance != null && GameApplication.Instance.Profiles != null)
                    GameApplication.Instance.Profiles.SaveProfile();
            }
        }

        /// <summary>
        /// Returns null for an unknown campaign or node id instead of throwing.
        /// </summary>
        private CampaignNode getNode(int campaignId, int nodeId)
        {
            if (_campaigns.ContainsKey(campaignId))
            {
                CampaignDescriptor cd = _campaigns[campaignId];
                if (cd.Nodes.ContainsKey(nodeId))
                    return cd.Nodes[nodeId];
            }
            return null;
        }

        public string GetNodePreviewImage(int campaignId, int nodeId)
        {
            CampaignNode node = getNode(campaignId, nodeId);
            // The is-check also handles a null node, so missing nodes and non-map nodes both
            // return null.
            if (node is CampaignMap)
            {
                CampaignMap cMap = node as CampaignMap;
                MapDescriptor map = _gameApp.MapRepository.GetMapByGuid(cMap.MapGuid);
                return map.PreviewImage;
            }
            return null;
        }

        public int GetMissionNumber(int campaignId, int nodeId)
        {
            CampaignNode node = getNode(campaignId, nodeId);
            if (node is CampaignMap)
            {
                CampaignMap cMap = node as CampaignMap;
                return cMap.MissionNumber;
            }
            // Cutscene, video and missing nodes all report mission number 0.
            return 0;
        }

        private CampaignDescriptor loadCampaign(string campaignFile, string path)
        {
            // Returns null when the file can't be read as this format, or when the name or
            // description element is missing. A missing id attribute gives campaign id 0.
            IGraphSerializer campaignGs = _resources.GetFileAsSerializer(campaignFile, "battleworldscampaign");
            if (campaignGs == null)
                return null;
            CampaignDescriptor campaign = new CampaignDescriptor();
            campaign.CampaignId = campaignGs.GetAttribute<int>("id", 0);
            campaign.FollowUpId = campaignGs.GetAttribute<int>("followup", -1);
            IGraphSerializer szNameNode = campaignGs.GetChildNode("name");
            if (szNameNode == null)
                return null;
            campaign.CampaignName = szNameNode.Text.Trim();
            IGraphSerializer szDescriptionNode = campaignGs.GetChildNode("description");
            if (szDescriptionNode == null)
                return null;
            campaign.Description = szDescriptionNode.Text.Trim() ;
            IGraphSerializer szLockedDescriptionNode = campaignGs.GetChildNode("descriptionLocked");
            if (szLockedDescriptionNode != null)
                campaign.LockedDescription = szLockedDescriptionNode.Text.Trim();
            else
                campaign.LockedDescription = campaign.Description;
            campaign.Nodes = new Dictionary<int, CampaignNode>();
            IGraphSerializer nodeContainerNode = campaignGs.GetChildNode("nodes");
            // Map, cutscene and video nodes share one dictionary keyed by nodeId, so
            // Dictionary.Add throws if two of them use the same id. Each map node needs a mapGuid
            // attribute that parses as a Guid.
            foreach (IGraphSerializer mapNode in nodeContainerNode.GetChildNodes("map"))
            {
                CampaignMap cMap = new CampaignMap();
                cMap.MapGuid = new Guid(mapNode.GetAttribute<string>("mapGuid", null));
                cMap.NodeId = mapNode.GetAttribute<int>("nodeId", 0);
                cMap.Unlocked = mapNode.GetAttribute<bool>("unlocked", false);
                cMap.MissionNumber = mapNode.GetAttribute<int>("missionNumber", 0);
                campaign.Nodes.Add(cMap.NodeId, cMap);
            }
            foreach (IGraphSerializer cutsceneNode in nodeContainerNode.GetChildNodes("cutscene"))
            {
                CampaignCutscene cCutscene = new CampaignCutscene();
                cCutscene.NodeId = cutsceneNode.GetAttribute<int>("nodeId", 0);
                cCutscene.Unlocked = cutsceneNode.GetAttribute<bool>("unlocked", false);
                cCutscene.CutsceneId = cutsceneNode.GetAttribute("cutscene", "");
                campaign.Nodes.Add(cCutscene.NodeId, cCutscene);
            }
            foreach (IGraphSerializer cutsceneNode in nodeContainerNode.GetChildNodes("video"))
            {
                CampaignVideo cVideo = new CampaignVideo();
                cVideo.NodeId = cutsceneNode.GetAttribute<int>("nodeId", 0);
                cVideo.Unlocked = cutsceneNode.GetAttribute<bool>("unlocked", false);
                cVideo.VideoId = cutsceneNode.GetAttribute("video", "");
                campaign.Nodes.Add(cVideo.NodeId, cVideo);
            }
            // Campaign maps are registered from the "maps" folder under the campaign's base
            // directory, once per campaign file found there.
            _mapRepository.LoadMaps(Path.Combine(path, "maps"), MapClassification.Campaign);
            campaign.SaveGame = _saveGames.GetCampaignSaveGame(campaign.CampaignId);
            return campaign;
        }

        public void Save(IGraphSerializer rootNode)
        {
            // Campaigns and nodes are written in ascending id order, so the output is stable from
            // one save to the next.
            foreach (CampaignDescriptor campaign in _campaigns.Values.OrderBy(c => c.CampaignId))
            {
                IGraphSerializer campaignNode = rootNode.CreateChildNode("campaign");
                campaignNode.SetAttribute("id", campaign.CampaignId);
                foreach (CampaignNode node in campaign.Nodes.Values.OrderBy(cn => cn.NodeId))
                {
                    IGraphSerializer nodeNode = campaignNode.CreateChildNode("node");
                    nodeNode.SetAttribute("id", node.NodeId);
                    nodeNode.SetAttribute("unlocked", node.Unlocked);
                    nodeNode.SetAttribute("done", node.Done);
                }
            }
        }

        public void Load(IGraphSerializer rootNode)
        {
            foreach (IGraphSerializer campaignNode in rootNode.GetChildNodes("campaign"))
            {
                int campaignId = campaignNode.GetAttribute<int>("id", 0);
                foreach (IGraphSerializer nodeNode in campaignNode.GetChildNodes("node"))
                {
                    int nodeId = nodeNode.GetAttribute<int>("id", 0);
                    // Entries for campaigns or nodes that were never loaded are skipped without
                    // error.
                    CampaignNode node = getNode(campaignId, nodeId);
                    if (node != null)
                    {
                        node.Unlocked = nodeNode.GetAttribute<bool>("unlocked", false);
                        node.Done = nodeNode.GetAttribute<bool>("done", false);
                        int mapNumber = GetMissionNumber(campaignId, nodeId);
                        // Finished map nodes with a positive mission number re-grant their mission
                        // achievement on every load.
                        if (node.Done && mapNumber > 0)
                            _gameApp.Achievements.UnlockMissionDoneAchievement(mapNumber);
                    }
                }
            }
        }
    }
}
