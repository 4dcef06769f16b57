/*
 * Default input mode that tracks the hovered hex and selects it when any mouse button but INTERACT
 * is released. It keeps mouseOverUnit set to the unit on that hex only when the hex is visible and
 * the unit isn't hidden for the current visibility layer's team.
 */
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Input
{
	public class BaseInputMode : InputMode
	{
		protected Map map;
		protected Hex? mouseOverHex;
		protected Unit mouseOverUnit;

		public BaseInputMode(Map map)
		{
			this.map = map;
		}

		public override void mouseDown(InputManager.MouseFunction button)
		{
		}

		/// <summary>
		/// Start takes the hex without calling HoverHex and only refreshes the hovered unit.
		/// </summary>
		public override void Start(Hex? mouseOverHex)
		{
			this.mouseOverHex = mouseOverHex;

			update();	
		}

		public override void mouseUp(InputManager.MouseFunction button)
		{
			if (mouseOverHex.HasValue &&
				button != InputManager.MouseFunction.INTERACT)
			{
				map.SelectHex(mouseOverHex);
			}
		}

		public override void setMouseOverHex(Hex? mouseOverHex)
		{
			// Unchanged values, including two nulls, return early so HoverHex and update don't run
			// again.
			if (this.mouseOverHex == mouseOverHex)
			{
				return;
			}

			this.mouseOverHex = mouseOverHex;

			map.HoverHex(mouseOverHex);

			update();
		}

		protected void updateMouseOverUnit(Hex? mouseOverHex)
		{
			VisibilityLayer visibilityLayer = map.Visibility.CurrentLayer;

			if (mouseOverHex.HasValue && visibilityLayer != null && visibilityLayer.IsVisible(mouseOverHex.Value))
			{
				Unit unit = map.Units[mouseOverHex.Value];

				if (unit != null && !unit.IsHiddenFor(visibilityLayer.Team))
				{
					mouseOverUnit = unit;
				}
				else
				{
					mouseOverUnit = null;
				}
			}
			else
			{
				mouseOverUnit = null;
			}
		}
		
		virtual protected void update()
		{
			updateMouseOverUnit(mouseOverHex);
		}
	}
}
