/*
 * BattleMessage bundles the text, color and position of one message for AddScrollingMessage.
 * AbstractIngameUnitUI is a base MonoBehaviour for per-unit UI. Its internal setters only store
 * the target transform, the screen and world positions, a previewed AttackResult and a visibility
 * flag in protected fields for subclasses to read. SetUnit, Refresh, AddScrollingMessage and
 * UnhiglightAllActions are empty virtual hooks, so the base class draws and updates nothing
 * itself.
 */
namespace GalsaNia.BW.Game.Unity.Components
{
    public class BattleMessage
    {
        public BattleMessage(string text, UnityEngine.Color color, UnityEngine.Vector3 position)
        {
            Text = text;
            Color = color;
            Position = position;
        }

        public UnityEngine.Vector3 Position { get; set; }

        public string Text { get; set; }

        public UnityEngine.Color Color { get; set; }
    }

    public class AbstractIngameUnitUI : UnityEngine.MonoBehaviour
    {
        public bool ShowActions { get; set; }

        public bool ActionsFollowMouse { get; set; }

        /// <summary>
        /// This has a private setter, so the only way to assign it is SetUnitManagerComponenent.
        /// </summary>
        public UnitManagerComponent UnitManagerComponent { get; private set; }

        public UnitHUD UnitHUD { get; set; }

        protected UnityEngine.Transform target;

        protected UnityEngine.Vector3 position;

        protected Core.Units.AttackResult attackResult;

        protected bool visible;
        protected UnityEngine.Vector3 worldPosition;

        internal void SetTarget(UnityEngine.Transform target)
        {
            this.target = target;
        }

        /// <summary>
        /// An override that does not call base leaves position and worldPosition unchanged for the
        /// rest of the class.
        /// </summary>
        public virtual void SetScreenPosition(UnityEngine.Vector3 position, UnityEngine.Vector3 worldPosition)
        {
            this.position = position;

            this.worldPosition = worldPosition;
        }

        public virtual void SetUnit(Core.Units.Unit unit)
        {
        }

        public virtual void Refresh(float dtime)
        {
        }

        internal void PreviewAttackResult(Core.Units.AttackResult attackResult)
        {
            this.attackResult = attackResult;
        }

        /// <summary>
        /// The argument named selected becomes the visible flag; nothing else happens here.
        /// </summary>
        internal void SetVisible(bool selected)
        {
            this.visible = selected;
        }

        public virtual void AddScrollingMessage(BattleMessage message)
        {
        }

        public virtual void SetUnitManagerComponenent(UnitManagerComponent unitManagerComponent)
        {
            this.UnitManagerComponent = unitManagerComponent;
        }

        public virtual void UnhiglightAllActions()
        {
        }
    }
}
