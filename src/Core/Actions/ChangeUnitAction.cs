/*
 * Defines a trigger action that swaps one action type for another on the unit taken from the event
 * context. Its loader reads and writes the action through the graph serializer under the type tag
 * "ChangeUnitAction". For any other type, Load returns null and Save returns false, so other
 * loaders can handle those entries.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ChangeUnitAction : Triggers.Action
	{
		public Core.Units.ActionType To { get; set; }

		public Core.Units.ActionType From { get; set; }

		public override void Execute(IEventContext context)
		{
			// Expects the context to hold a unit under the key "unit"; a unit without an
			// ActionModule is left unchanged.
			var owner = context.GetValue<Core.Units.Unit>("unit");
			var actModule = owner.Modules.FindFirst<ActionModule>();
			if (actModule != null)
			{
				actModule.ChangeAction(From, To);

			}
		}



		public override string ToString()
		{
			return string.Format( "Change Unit Action from \"{0}\" to \"{1}\"", From, To );
		}
	}

	public class ChangeUnitActionActionLoader : ILoader<Triggers.Action>
	{
		public Triggers.Action Load(IGraphSerializer serializer)
		{
			// From and to both default to Attack when the attribute is absent, so an entry with
			// neither attribute changes Attack to Attack.
			if (serializer.GetAttribute( "type","" ) == "ChangeUnitAction")
			{
				return new ChangeUnitAction()
				{
					From = serializer.GetAttribute<Core.Units.ActionType>( "from",Core.Units.ActionType.Attack),
					To = serializer.GetAttribute<Core.Units.ActionType>( "to", Core.Units.ActionType.Attack)
				};
			}
			return null;
		}

		public bool Save(Triggers.Action item, IGraphSerializer serializer)
		{
			var action = item as ChangeUnitAction;
			if (action != null)
			{
				serializer.SetAttribute("type", "ChangeUnitAction");
				serializer.SetAttribute("from", action.From);
				serializer.SetAttribute("to", action.To);
				return true;
			}
			return false;
		}

		public Triggers.Action CreateNew()
		{
			return new ChangeUnitAction();
		}

		public string Name
		{
			get { return "ChangeUnitAction"; }
		}
	}
}
