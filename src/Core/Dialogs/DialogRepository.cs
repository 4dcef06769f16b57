/*
 * Keeps dialogs in insertion order. GetDialog returns the first dialog with a matching name, or
 * null, so when names repeat, later dialogs with that name are never found by name.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Dialogs
{
    public class DialogRepository
    {
        private readonly List<Dialog> _dialogs;
        public IEnumerable<Dialog> Dialogs { get { return _dialogs; } }

        public DialogRepository()
        {
            _dialogs = new List<Dialog>();
        }

        public Dialog GetDialog(string name)
        {
            return _dialogs.FirstOrDefault(each => each.Name == name);
        }

        internal void Clear()
        {
            _dialogs.Clear();
        }

        public void AddDialog(Dialog dialog)
        {
            _dialogs.Add(dialog);
        }

        public void RemoveDialog(Dialog dialog)
        {
            // Removes only the first matching entry; removing a dialog that is not in the list
            // does nothing.
            _dialogs.Remove(dialog);
        }


    }
}
