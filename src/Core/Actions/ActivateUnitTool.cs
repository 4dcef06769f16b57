/*
 * Trigger action that tells the interact module of the unit from the event context to activate a
 * named tool, with a loader that reads and writes the tool name.
 */
namespace GalsaNia.BW.Game.Core.Actions
{
	using GalsaNia.BW.Game.Core.Game;
	using GalsaNia.BW.Game.Core.Missions;
	using GalsaNia.BW.Game.Core.Resources;
	using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Core.Triggers;
	using GalsaNia.BW.Game.Core.Units;
	using GalsaNia.BW.Game.Core.Units.Modules;
	using GalsaNia.BW.Game.Core.Utils;

	using Pixelpracht.Geometry2D;

	using UnityEngine;
	using Action = GalsaNia.BW.Game.Core.Triggers.Action;

	public class ActivateUnitTool : Action
	{
		public string ToolName { get; set; }

		public ActivateUnitTool ()
		{
		}
		
		public override void Execute(IEventContext context)
		{
			// The event context must supply a Unit under the key unit; only its first
			// InteractModule is used.
			var unit = context.GetValue<Unit>("unit");
			var m = unit.Modules.FindFirst<InteractModule>();
			// Units without an InteractModule are skipped silently.
			if(m != null)
			{
				m.ActivateTool(ToolName);
			}
		}

		public override string ToString()
		{
			return string.Format("Activate Unittool {0}", ToolName);
		}
	}

	public class ActivateUnitToolActionLoader : ILoader<Action>
	{
		#region ILoader<Action> implementation

		public Action Load (IGraphSerializer serializer)
		{
			if (serializer.GetAttribute("type", "") == "ActivateUnitTool") {
				var actionInst = new ActivateUnitTool() {
					ToolName = serializer.GetAttribute<string>("tool", "")
				};
				return actionInst;
			}
			return null;
		}
		
		public bool Save (Action item, IGraphSerializer serializer)
		{
			var conditionInst = item as ActivateUnitTool;
			if (conditionInst != null)
			{
				serializer.SetAttribute("type", "ActivateUnitTool");
				
				serializer.SetAttribute("tool", conditionInst.ToolName);
				
				return true;
			}
			return false;
		}

		public Action CreateNew ()
		{
			var action = new ActivateUnitTool();

			return action;
		}

		public string Name
		{
			get
			{
				// This is a readable label; the type attribute written and matched by Save and
				// Load is ActivateUnitTool.
				return "Activate a Units Tool";
			}
		}
		#endregion
	}
}
