/*
 * Spawns floating text for battle messages: each call instantiates the floatingText prefab, gets
 * its FloatingText behaviour and sets it up with the message text and colour at the given anchor.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Game;
using UnityEngine;
using GalsaNia.BW.Game.Unity.Behaviours;

namespace GalsaNia.BW.Game.Unity.Components
{
    public class ScrollingMessageComponent : GameComponent
    {
        public GameObject floatingText;

        public override bool InitializeComponent()
        {
            return base.InitializeComponent();
        }



        public void CreateMessageLabel(BattleMessage message, Vector3 anchor)
        {
            GameObject go = Instantiate(floatingText) as GameObject;
            IFloatingText floatingTextBehaviour = go.GetComponent("FloatingText") as IFloatingText;
            // Awake is called by hand first; SpawnAt then places the text relative to this
            // object's transform before Init sets text and colour.
            floatingTextBehaviour.Awake();
            floatingTextBehaviour.SpawnAt(this.gameObject.transform, anchor);
            floatingTextBehaviour.Init(message.Text, message.Color);
        }
    }
}
