/*
 * Sets the scene's ambient light to AmbientColor just before this camera renders and restores the
 * previous value afterwards. Only this camera's image uses the preview colour.
 */
using UnityEngine;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/UnitPreview Camera")]
    class UnitPreviewCameraComponent : MonoBehaviour
    {
        public Color AmbientColor;
        private Color _oldColor;

        void OnPreRender ()
		{
			if (this.camera) {
				_oldColor = RenderSettings.ambientLight;
				RenderSettings.ambientLight = this.AmbientColor;
			}
		}
		
		void OnPostRender ()
		{
			if (this.camera) {
				RenderSettings.ambientLight = _oldColor;
			}
		}
    }
}
