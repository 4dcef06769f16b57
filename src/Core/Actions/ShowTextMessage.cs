/*
 * Trigger action that asks the application-wide help manager to show a text message by id, with a
 * loader that keeps the id in the textmessage attribute.
 */
namespace GalsaNia.BW.Game.Core.Actions
{
	using GalsaNia.BW.Game.Core.Triggers;
	using GalsaNia.BW.Game.Core.Game;
	using GalsaNia.BW.Game.Core.Resources;
	using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Unity.Rendering;
	using UnityEngine;
	
	public class ShowTextMessage : Action
	{
		public string TextMessageId { get; set; }

		public override void Execute(IEventContext e)
		{
			// No RegisterWithGame step is needed: the help manager is reached through the static
			// GameApplication.Instance at execution time.
			GameApplication.Instance.HelpManager.ShowTextMessage(TextMessageId);
		}

		public override string ToString()
		{
			return string.Format("Show Text Message {0}", TextMessageId);
		}
	}
	
	public class ShowTextMessageActionLoader : ILoader<Action>
	{
		#region ILoader<Action> implementation
		
		public Action Load (IGraphSerializer serializer)
		{
			if (serializer.GetAttribute("type", "") == "ShowTextMessage") {
				var actionInst = new ShowTextMessage() {
					TextMessageId = serializer.GetAttribute<string>("textmessage", "")
				};
				return actionInst;
			}
			return null;
		}
		
		public bool Save (Action item, IGraphSerializer serializer)
		{
			var conditionInst = item as ShowTextMessage;
			if (conditionInst != null)
			{
				serializer.SetAttribute("type", "ShowTextMessage");
				
				serializer.SetAttribute("textmessage", conditionInst.TextMessageId);
				
				return true;
			}
			return false;
		}
		
		public Action CreateNew ()
		{
			var action = new ShowTextMessage();
			
			return action;
		}
		
		public string Name
		{
			get
			{
				return "Show Text Message";
			}
		}
		#endregion
	}
}
