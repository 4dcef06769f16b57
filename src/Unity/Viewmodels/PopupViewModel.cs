/*
 * Popup view model that shows itself and reports how it was closed. ShowDialog shows the popup and
 * stores a callback. Close runs the OnClose hook, passes the result to the callback and then hides
 * the popup.
 */
using System;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Viewmodels
{
    public class PopupViewModel : ViewModel
    {

        /// <summary>
        /// The values are separate bits, so results can be combined. For example, OK | CANCEL is 5.
        /// </summary>
        [Flags]
        public enum DialogResult
        {
            OK = 1,
            YES = 2,
            CANCEL = 4,
            NO = 8
        }

        public delegate void DialogCloseDelegate(PopupViewModel popup, DialogResult result);

        private DialogCloseDelegate _closeDelegate;

        public PopupViewModel(string name) : base(name)
        {
        }

        public void ShowDialog(DialogCloseDelegate closeDelegate)
        {
            Show();
            // Sets z to -20 while keeping x and y.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -20);
            // Replaces any earlier callback. The callback is kept after Close, so a later Close
            // calls it again.
            _closeDelegate = closeDelegate;
        }

        public void Close(DialogResult result)
        {
            OnClose();
            if (_closeDelegate != null)
            {
                _closeDelegate(this, result);
            }
            Hide();
        }

        /// <summary>
        /// Hook that runs before the close callback and Hide. It is empty here.
        /// </summary>
        protected virtual void OnClose()
        {

        }
    }
}
