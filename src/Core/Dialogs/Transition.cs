/*
 * Describes one transition in a dialog: its text, the node it leads to and its actions; Reset
 * makes it active again.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Dialogs
{
    /// <summary>
    /// Eine Transition im Dialog
    /// </summary>
    public class Transition
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Text { get; set; }
        public string TargetNode { get; set; }
        public ActionCollection Actions { get; set; }

        /// <summary>
        /// Only Active is restored; Id, Text, TargetNode and Actions keep their values.
        /// </summary>
        public void Reset()
        {
            Active = true;
        }
    }
}
