/*
 * Creates an autosave after every fifth turn start of a local human player, unless an online game
 * is running; the count restarts whenever a game starts.
 */
using System;
using GalsaNia.BW.Game.Core;
using UnityEngine;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Unity.Components
{

    [AddComponentMenu("GalsaNia/Battleworlds/Components/AutoSave Component")]
    public class AutoSaveComponent : GameComponent
    {
		private int _counter;
		
        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
            {
                return false;
            }

            this.Game.Processor.TurnStarted += ProcessorTurnStarted;
            
            this.Game.Processor.GameStarted += Processor_GameStarted;
			
            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            // Unsubscribing both handlers stops turn counting once the component is torn down.
            this.Game.Processor.TurnStarted -= ProcessorTurnStarted;
            this.Game.Processor.GameStarted -= Processor_GameStarted;
        }
		
        public void ProcessorTurnStarted(object sender, GameProcessorEventArgs e)
        {
            if (e.Player.PlayerType == PlayerType.LocalHuman)
            {
                _counter++;
            }
            // The counter resets even when the online check skips the save, so an online game
            // never builds up a pending save.
            if (_counter >= 5)
            {
                if (!GameApp.Multiplayer.IsOnlineGameRunning) {
                    GameApp.SaveGameManager.CreateAutoSave();
                }
                _counter = 0;
            }
        }
        public void Processor_GameStarted(object sender, EventArgs e)
        {
            _counter = 0;
        }
    }
}
