using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core
{
    /// <summary>
    /// Moves the application between its states (menu, game, custom scenes) as the engine side
    /// loads the scenes.
    /// </summary>
    public interface IApplicationStateHandler
    {
        int CampaignId { get; }

        int CampaignNodeId { get; }

        Guid MapGuid { get; }

        string CurrentState { get; }

        SceneStartupInfo StartupInfo { get; set; }

        void LeaveCustomScene();

        void StartOnlineGame(IGraphSerializer gameState, IEnumerable<Player> players, uint seed);

        void LoadOnlineGame(IGraphSerializer gameState);

        void LoadGame(IGraphSerializer gameState, int campaignId, int campaignNodeId, Guid mapGuid);
    }
}
