/*
 * Trigger action that adds or removes a named aura on a unit, paired with a loader that reads and
 * writes it as type, action and aura attributes. Load and Save both key on the type value
 * "UnitAura", so a node is turned back into this action only when it carries that tag.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class UnitAura : Action
	{
		public string AuraName { get; set; }

		public enum UnitAuraAction
		{
			Add,
			Remove
		}

		public UnitAuraAction Action { get; set; }

		public UnitAura()
		{
        }

		public override void Execute(IEventContext context)
		{
			// The event context must hold a Unit under the key "unit"; that unit's manager carries
			// out the aura change.
			Unit unit = context.GetValue<Unit>("unit");

			if (Action == UnitAuraAction.Add)
			{
				unit.Manager.ApplyAuraOnUnit(AuraName, unit, true);
			}
			else if (Action == UnitAuraAction.Remove)
			{
				unit.Manager.RemoveAuraFromUnit(AuraName, unit);
			}
        }

		public override string ToString()
		{
			return String.Format("Aura {0} on Unit", AuraName);
		}
	}

	public class UnitAuraActionLoader : ILoader<Action>
	{
		public Action Load(IGraphSerializer serializer)
		{
			string type = serializer.GetAttribute<string>("type", "");

			// A node of any other type yields null rather than an action.
			if (type != "UnitAura")
			{
				return null;
			}

			UnitAura result = new UnitAura
			{
				Action = serializer.GetAttribute<UnitAura.UnitAuraAction>("action"),
				AuraName = serializer.GetAttribute<string>("aura")
			};

			return result;
		}

		public bool Save(Action item, IGraphSerializer serializer)
		{
			// A non-UnitAura item makes Save return false without writing any attribute.
			UnitAura action = item as UnitAura;

			if (action != null)
			{
				serializer.SetAttribute("type", "UnitAura");
				serializer.SetAttribute("action", action.Action);
				serializer.SetAttribute("aura", action.AuraName);

				return true;
			}

			return false;
		}

		public Action CreateNew()
		{
			return new UnitAura();
		}

		public string Name
		{
			get { return "UnitAura"; }
		}
	}
}
