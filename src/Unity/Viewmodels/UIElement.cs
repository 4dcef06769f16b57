using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Viewmodels
{
    /// <summary>
    /// Finds the viewmodel of the parent hierarchy and calls the viewmodel on click and on tooltip events.
    /// </summary>
    [AddComponentMenu("GalsaNia/Battleworlds/GUI/UIElement")]
    public class UIElement : MonoBehaviour
    {
        /// <summary>
        /// Cached after the first lookup, so later events skip the hierarchy walk.
        /// </summary>
        public ViewModel viewModel;
        public string UITag;

        /// <summary>
        /// Calls viewmodel.OnClick() on click event
        /// </summary>
        private void OnClick()
        {
            ViewModel viewModel = FindViewmodel(this.transform);
            if (viewModel != null)
            {
                viewModel.OnClick(this);
            }
        }

        /// <summary>
        /// Calls viewmodel.OnTooltip(bool show) on tooltip event
        /// </summary>
        private void OnTooltip(bool show)
        {
            ViewModel viewModel = FindViewmodel(this.transform);
            if (viewModel != null)
            {
                viewModel.OnTooltip(this, show);
            }
        }

        /// <summary>
        /// Finds the viewmodel in the gameObject hierarchy
        /// </summary>
        private ViewModel FindViewmodel(Transform transform)
        {
            // Walks from this object up through its parents and caches the first ViewModel found;
            // returns null if none exists up to the root.
            if (viewModel != null) { return viewModel; }
            ViewModel foundViewmodel = transform.GetComponent<ViewModel>();
            if (foundViewmodel)
            {
                viewModel = foundViewmodel;
                return foundViewmodel;
            }
            else
            {
                if (transform.parent != null)
                {
                    return FindViewmodel(transform.parent);
                }
            }
            return null;
        }
    }
}
