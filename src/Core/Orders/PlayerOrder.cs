using System;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Orders
{
    /// <summary>
    /// Order die den Spieler steuert.
    /// </summary>
    public class PlayerOrder : Order
    {
        /// <summary>
        /// Informationen was der Spieler machen soll.
        /// </summary>
        public PlayerOrder.ActionType Action;

        /// <summary>
        /// Aktion die eine PlayerOrder ausführt.
        /// </summary>
        public enum ActionType
        {
            /// <summary>
            /// Runde beenden.
            /// </summary>
            EndTurn,
            /// <summary>
            /// Runde beginnen.
            /// </summary>
            BeginTurn,
        }

        
        /// <summary>
        /// Konstruktort für einena Spielroder.
        /// </summary>
        /// <param name="executer">Der bearbeiter der Order.</param>
        public PlayerOrder(IOrderExecuter executer, PlayerOrder.ActionType action)
            : base(executer)
        {
            this.Action = action;
        }

        /// <summary>
        /// Default-Konstruktor.
        /// </summary>
        public PlayerOrder()
        { }

        /// <summary>
        /// Umwandlung in einen Node.
        /// </summary>
        /// <param name="orderNode">Node-Objekt.</param>
        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            // The action is stored under a child named "targetunit", and Deserialize reads the
            // same name, so both must change together.
            IGraphSerializer action = orderNode.CreateChildNode("targetunit");
            action.SetAttribute("action", this.Action);
        }

        /// <summary>
        /// Extrahieren der Eigenschaften aus einem gegebenen Node.
        /// </summary>
        /// <param name="orderNode">Node-Objekt.</param>
        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            IGraphSerializer action = orderNode.GetChildNode("targetunit");
            // A missing attribute reads as EndTurn. A missing child node makes action null.
            this.Action = action.GetAttribute<PlayerOrder.ActionType>("action", PlayerOrder.ActionType.EndTurn);
        }
    }
}
