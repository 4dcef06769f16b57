/*
 * Base component for building widgets. Each virtual method here builds nothing and returns 0, and
 * overriding types supply the real widgets. Translator is a settable property that none of the
 * methods shown here read.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Unity.Viewmodels
{
	public class IWidgetFactory : GameComponent
	{

		public virtual float AddText(GameObject parent, float x, float y, string text)
		{
			return 0.0f;
		}

		public virtual float AddHeadline(GameObject parent, float y, string headline)
		{
			return 0.0f;
		}

		public virtual float AddUpdatePlate(GameObject parent, string name, Game.Core.Units.Upgrades.UnitUpgradeTemplate upgrade, float x, float y)
		{
			return 0.0f;
		}

		public virtual float AddUpdateButton(GameObject parent, string name, string upgradeTitle, string upgradeText,
			string upgradeIcon, float x, float y, bool alignRight, bool button, bool inactive)
		{
			return 0.0f;
		}
		
		public Core.I18n.Translator Translator
		{
			get;
			set;
		}
	}
}
