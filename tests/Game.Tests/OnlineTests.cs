using System;
using System.Linq;
using System.Reflection;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Host;
using GalsaNia.BW.Game.Unity;
using UnityEngine;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The online issue's jobs that need no server: campaign progress and the loopback link.
    /// </summary>
    public class OnlineTests
    {
        private static GameApplication App
        {
            get { return RunningGame.App; }
        }

        [Fact]
        public void AWonCampaignMissionUnlocksTheNextNodeAndRecordsTheScore()
        {
            var handler = (GameStateHandler)App.StateHandler;
            var descriptor = Program.FindMap("c0a80101-0000-4000-8000-000000000001");
            MapData data = null;
            App.MapRepository.GetMapDataByGuid(descriptor.Uid, d => data = d);
            EngineLoop.RunUntil(() => data != null, 100);
            handler.StartGame(data.Data, descriptor.GetPlayers(App.I18n), 1, 1, descriptor.Uid);
            EngineLoop.RunUntil(() => !handler.Loading, 1000);
            Assert.False(App.CampaignManager.IsNodeUnlocked(1, 2));

            App.Game.Variables.SetValue("challenge_score", 42);
            App.Game.Mission.MissionTargets.Single(t => t.Name == "win").State = MissionTarget.MissionState.Success;
            Assert.True(App.CampaignManager.IsNodeUnlocked(1, 2));
            Assert.Equal("campaignID=1,nodeID=2", handler.StartupInfo.StartWindowParams);
            Assert.Contains(App.HighScoreManager.getScores(descriptor.Uid), s => s.value == 42);
            handler.StartupInfo = null;

            App.Profiles.LoadProfile();
            Assert.True(App.CampaignManager.IsNodeUnlocked(1, 2));
        }

        private static string _received;

        private static void OnData(object sender, EventArgs e)
        {
            _received = (string)e.GetType().GetProperty("Data").GetValue(e);
        }

        [Fact]
        public void TheLoopbackLinkCarriesTheNoticeOfEachOrder()
        {
            RunningGame.StartMap("Hot Seat");
            var other = new NetworkManager(new OrderDispatcher(new ObjectRegistry()));
            // The game keeps the received text's event internal; the test listens to it as a peer.
            var dataReceived = typeof(NetworkManager).GetEvent("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            EventHandler<EventArgs> onData = OnData;
            dataReceived.GetAddMethod(true).Invoke(other, new object[] { Delegate.CreateDelegate(dataReceived.EventHandlerType, onData.Target, onData.Method) });
            _received = null;

            App.Network.StartListen();
            other.TryConnect();
            Assert.True(RunningGame.RunUntil(() => { other.Update(Time.deltaTime); return App.Network.Connected && other.Connected; }, 300));

            RunningGame.EndTurn();
            Assert.True(RunningGame.RunUntil(() => { other.Update(Time.deltaTime); return _received != null; }, 300));
            Assert.StartsWith("An Order was executed", _received);
        }
    }
}
