/*
 * Order that applies an upgrade identified by a string key; the key is stored in the "key"
 * attribute of an "upgrade" child node, after the base order data.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Orders {
    public class UpgradeOrder : Order {
        public string UpgradeKey { get; private set; }

        /// <summary>
        /// Leaves UpgradeKey null until Deserialize fills it; a node without "key" also yields
        /// null.
        /// </summary>
        public UpgradeOrder() {
        }

        public UpgradeOrder(Unit executer, string upgradeKey) : base(executer) {
            UpgradeKey = upgradeKey;
        }

        public override void Serialize(IGraphSerializer orderNode) {
            base.Serialize(orderNode);
            IGraphSerializer target = orderNode.CreateChildNode("upgrade");
            target.SetAttribute("key", UpgradeKey);
        }

        public override void Deserialize(IGraphSerializer orderNode) {
            base.Deserialize(orderNode);
            IGraphSerializer target = orderNode.GetChildNode("upgrade");
            UpgradeKey = target.GetAttribute<string>("key", null);
        }
    }
}
