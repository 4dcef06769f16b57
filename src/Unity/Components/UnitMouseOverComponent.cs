/*
 * Keeps the controller of the most recently highlighted unit: on initialization it finds the
 * UnitManagerComponent and subscribes to the game's unit-highlight event, maps each highlighted
 * unit to its controller, and unsubscribes on deinitialization.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Unity.Terrain;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/UnitMouseOverComponent")]
    public class UnitMouseOverComponent : GameComponent
    {
        private UnitController _selectedUnit;

        public UnitManagerComponent UnitManager { get; private set; }

        /// <summary>
        /// Returns false, without subscribing to the event, when no UnitManagerComponent is found.
        /// </summary>
        public override bool InitializeComponent()
        {
            UnitManager = GameApp.Components.Find<UnitManagerComponent>();
            if (!UnitManager) return false;

            this.Game.Units.OnUnitHighlighted += OnUnitHighlighted;

            return true;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            this.Game.Units.OnUnitHighlighted -= OnUnitHighlighted;
        }

        public UnitMouseOverComponent()
        {
            
        }

        private void OnUnitHighlighted(object sender, Core.Units.UnitEventArgs.UnitEventArgs e)
        {
            _selectedUnit = UnitManager.GetUnitControllerByUnit(e.Unit);
        }

        public override void UpdateComponent(float dt)
        {

        }

    }
}
