using UnityEngine;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Unity.Units;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// Handles the visual display of the "selection circle" when the unit is selected as well as visualise the health and select-state of the unit
    /// </summary>
    public class UnitHUD : MonoBehaviour
    {
        /// <summary>
        /// The texture that contains the visual sprites. Must be the same as used in the visual unit
        /// </summary>
        public Texture2D HUDTexture;
        /// <summary>
        /// The size on screenspace
        /// </summary>
        public float scale = 1.0f;

        private GalsaNia.BW.Game.Core.Units.Unit _unit;

        /// <summary>
        /// The source on the sprite sheet for the visual unit
        /// </summary>
        private Rect _sourceRectBackground;
        /// <summary>
        /// The source on the sprite sheet for the visual unit
        /// </summary>
        private Rect _sourceRectBar;

        /// <summary>
        /// when set a preview of the attack is rendered
        /// </summary>
        private GalsaNia.BW.Game.Core.Units.AttackResult _attackResult;
        /// <summary>
        /// The source on the sprite sheet for the visual unit
        /// </summary>
        private Rect[] _sourceRectAction;
        /// <summary>
        /// Is this unit currently selected or not
        /// </summary>
        private bool _visible;
        /// <summary>
        /// reference to the ingameUI
        /// </summary>
        private AbstractIngameUnitUI _ingameUI;

        /// <summary>
        /// Returns the currenct Ingame-UI
        /// </summary>
        public AbstractIngameUnitUI IngameUI
        {
            get { return _ingameUI; }
        }

        /// <summary>
        /// should actions follow the mouse
        /// </summary>
        private bool _actionsFollowMouse;

        public Transform HUDAnchor;

        public bool ActionsFollowMouse
        {
            get { return _actionsFollowMouse; }
            set
            {
                // The overlay is only updated when the value really changes.
                if (value != _actionsFollowMouse)
                {
                    _actionsFollowMouse = value;
                    if (_ingameUI != null)
                    {
                        _ingameUI.ActionsFollowMouse = value;
                    }
                }
            }
        }

        /// <summary>
        /// should actions be visible
        /// </summary>
        private bool _showActions;

        public bool ShowActions
        {
            get { return _showActions; }
            set
            {
                _showActions = value;
                if (_ingameUI != null)
                {
                    _ingameUI.ShowActions = value;
                }
            }
        }

        /// <summary>
        /// Assigning a unit hides the HUD and turns off mouse-following, so a reused HUD starts out
        /// hidden.
        /// </summary>
        internal void setUnit(GalsaNia.BW.Game.Core.Units.Unit unit)
        {
            _unit = unit;
            SetVisible(false);
            if (_ingameUI != null)
            {
                _ingameUI.SetUnit(unit);
            }
            ActionsFollowMouse = false;
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        void Awake()
        {
            // UV rectangles are fractions of HUDTexture, so the texture must keep the sprite
            // layout these values assume.
            _sourceRectBackground = new Rect(0.00390625f, (1 - 0.25f / 8), 0.125f, 0.02734375f);
            _sourceRectBar = new Rect(0.1953125f, 0.9765625f, 0.01171875f, 0.01953125f);

            _sourceRectAction = new Rect[5];
            // Indices 2 and 4 use the same sprite rectangle.
            _sourceRectAction[1] = new Rect(0.4765625f, 0.890625f, 0.109375f, 0.109375f);
            _sourceRectAction[0] = new Rect(0.4765625f, 0.78125f, 0.109375f, 0.109375f);
            _sourceRectAction[2] = new Rect(0.4765625f, 0.671875f, 0.109375f, 0.109375f);
            _sourceRectAction[3] = new Rect(0.4765625f, 0.5625f, 0.109375f, 0.109375f);
            _sourceRectAction[4] = new Rect(0.4765625f, 0.671875f, 0.109375f, 0.109375f);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        void Update()
        {
            if (_ingameUI != null)
            {
                Vector3 anchor;
                if (HUDAnchor != null)
                {
                    anchor = HUDAnchor.localPosition;
                }
                else
                {
                    anchor = Vector3.zero;
                }

                // The viewport position drives the overlay's screen placement. The world position
                // with the HUDAnchor offset is passed along as well.
                _ingameUI.SetScreenPosition(Camera.main.WorldToViewportPoint(this.transform.position + anchor),
                    this.transform.position + anchor);
                _ingameUI.Refresh(Time.deltaTime);
            }
        }

        internal void PreviewAttackResult(AttackResult attackResult)
        {
            _attackResult = attackResult;
            if (_ingameUI != null)
            {
                _ingameUI.PreviewAttackResult(attackResult);
            }
        }

        internal void SetVisible(bool selected)
        {
            _visible = selected;
            if (_ingameUI != null)
            {
                _ingameUI.SetVisible(selected);
            }
        }

        internal void SetIngameUnitUI(AbstractIngameUnitUI ingameUI)
        {
            _ingameUI = ingameUI;
            // The overlay gets a back reference to this HUD, and the current unit and display
            // state are pushed at once if setUnit ran first. Any order of setUnit and
            // SetIngameUnitUI gives the same result.
            _ingameUI.UnitHUD = this;
            _ingameUI.SetVisible(_visible);
            if (_unit != null)
            {
                _ingameUI.SetUnit(_unit);
            }
            _ingameUI.ActionsFollowMouse = _actionsFollowMouse;
            _ingameUI.ShowActions = _showActions;
            if (_attackResult != null)
            {
                _ingameUI.PreviewAttackResult(_attackResult);
            }
        }

        internal void AddScrollingMessage(BattleMessage message)
        {
            if (_ingameUI != null)
            {
                _ingameUI.AddScrollingMessage(message);
            }
        }
    }
}
