/*
 * Carries the Dialog that an event refers to, in a readonly field set once by the constructor.
 */
using System;
using GalsaNia.BW.Game.Core.Maps;

namespace GalsaNia.BW.Game.Core.Dialogs
{
    public class DialogEventArgs: EventArgs
    {
        public readonly Dialog dialog;
        public DialogEventArgs(Dialog dialog)
        {
            this.dialog = dialog;
        }
    }
}
