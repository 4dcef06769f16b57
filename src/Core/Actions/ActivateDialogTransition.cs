/*
 * Trigger action that switches one dialog transition on or off, plus its loader for the serialized
 * graph. RegisterWithGame must run before Execute, since it captures the game's dialog manager.
 * Execute resolves the dialog, then the node, then the transition by id, falling back to the
 * current dialog and current node when names are empty. The loader maps the type, transition,
 * active, dialog and node attributes to and from the properties.
 */
namespace GalsaNia.BW.Game.Core.Actions
{
	using System.Linq;
    using GalsaNia.BW.Game.Core.Dialogs;
    using GalsaNia.BW.Game.Core.Game;
	using GalsaNia.BW.Game.Core.Resources;
	using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Core.Triggers;

	public class ActivateDialogTransition : Action
	{
		private DialogManager _dialogs;
		public string DialogName { get; set; }
		public string NodeName { get; set; }
		public int TransitionId { get; set; }
		public bool Active { get; set; }

        public override void RegisterWithGame (GameInstance game)
        {
            base.RegisterWithGame (game);
            _dialogs = game.Dialogs;
        }

		public override void Execute(IEventContext e)
		{
		    if (_dialogs == null) {
		        Utils.Logger.Log("_dialogs == null");
		    }

			// A null or empty DialogName targets the dialog currently running; otherwise the
			// dialog is looked up by name in the repository.
			var dialog = string.IsNullOrEmpty (DialogName) ? _dialogs.CurrentDialog : _dialogs.Repository.GetDialog (DialogName);
			var node = string.IsNullOrEmpty (NodeName) ? dialog.CurrentNode : dialog.GetNode (NodeName);
			// If no transition on the node has the configured id, the action does nothing.
			var transition = node.Transitions.FirstOrDefault(t => t.Id == TransitionId);
			if (transition != null) {
				transition.Active = Active;	
			}
		}

		public override string ToString()
		{
			return string.Format("Activate Dialog Transition of {0}", DialogName);
		}
	}
	
	public class ActivateDialogTransitionActionLoader : ILoader<Action>
	{
		#region ILoader<Action> implementation
		
		public Action Load (IGraphSerializer serializer)
		{
			if (serializer.GetAttribute("type", "") == "ActivateDialogTransition") {
				// A node without a transition attribute yields null rather than an action aimed at
				// id 0.
				if (!serializer.HasAttribute("transition")) {
					return null;
				}
				var transitionId = serializer.GetAttribute<int>("transition", 0);
				var actionInst = new ActivateDialogTransition() {
					TransitionId = transitionId,
					Active = serializer.GetAttribute<bool>("active", true),
					DialogName = serializer.GetAttribute<string>("dialog", null),
					NodeName = serializer.GetAttribute<string>("node", null)
				};
				return actionInst;
			}
			return null;
		}
		
		public bool Save (Action item, IGraphSerializer serializer)
		{
			var a = item as ActivateDialogTransition;
			if (a == null) {
				return false;
			}
			
			serializer.SetAttribute("type", "ActivateDialogTransition");
			serializer.SetAttribute("transition", a.TransitionId);
			
			// Active defaults to true on load, so it is written only when false; a node without
			// the attribute loads back as active.
			if (!a.Active) { // save default to false
				serializer.SetAttribute("active", a.Active);
			}
			
			// Empty names are left out; they load back as null, which Execute treats like empty,
			// meaning the current dialog or node.
			if (!string.IsNullOrEmpty(a.DialogName)) { 
				serializer.SetAttribute("dialog", a.DialogName);
			}
			
			if (!string.IsNullOrEmpty(a.NodeName)) { 
				serializer.SetAttribute("node", a.NodeName);
			}
			
			return true;
		}
		
		public Action CreateNew ()
		{
			var action = new ActivateDialogTransition();
			
			return action;
		}
		
		public string Name
		{
			get
			{
				return "ActivateDialogTransition";
			}
		}
		#endregion
	}
}
