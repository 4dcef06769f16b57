/*
 * Reads and writes the dialogs of a DialogRepository as a tree of serializer nodes: each dialog
 * holds node children, each node holds transition children and onEnter/onLeave action lists, and
 * each transition may hold an actions list. LoadMap replaces the repository's contents, and
 * SaveMap writes every repository dialog under the given element, with the private Load and Save
 * methods mirroring each other level by level. Element names come from the instance fields at the
 * end, so loading and saving use the same names.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Dialogs
{
	public class DialogLoader : IMapLoader
    {
		public DialogLoader(DialogRepository repository)
		{
			this._repository = repository;
		}

		public void LoadMap(IGraphSerializer element)
		{
            // Clearing first makes a load replace, not merge with, any dialogs already in the
            // repository.
            this._repository.Clear();
            foreach (IGraphSerializer node in element.GetChildNodes(this.DIALOG_NODE_NAME))
            {
                Dialog dialog = this.LoadDialog(node);
                this._repository.AddDialog(dialog);
            }
		}

		public void SaveMap(IGraphSerializer element)
		{
			foreach (Dialog dialog in this._repository.Dialogs)
			{
				IGraphSerializer node = element.CreateChildNode(this.DIALOG_NODE_NAME);
				this.SaveDialog(dialog, node);
			}
		}

		private Dialog LoadDialog(IGraphSerializer dialogNode)
		{
            Dialog dialog = new Dialog();
			// Missing attributes fall back to these defaults: not exhausted, an empty name and an
			// empty start node.
			dialog.Exhausted = dialogNode.GetAttribute<bool>("exhausted", false);
			dialog.Name = dialogNode.GetAttribute("name", "");
			dialog.StartNodeName = dialogNode.GetAttribute("start", "");
			// Without a current attribute, CurrentNodeName keeps whatever value a new Dialog
			// starts with; SaveDialog omits it when null, so the pair round-trips.
			if (dialogNode.HasAttribute("current"))
			{
				dialog.CurrentNodeName = dialogNode.GetAttribute("current", "");
			}
			foreach (IGraphSerializer node in dialogNode.GetChildNodes(this.DIALOG_NODE_NODE_NAME))
			{
                DialogNode dialogNode2 = this.LoadDialogNode(node);
				dialog.AddNode(dialogNode2);
			}
			return dialog;
		}

		private DialogNode LoadDialogNode(IGraphSerializer dialogNodeNode)
		{
            DialogNode dialogNode = new DialogNode();
			dialogNode.Name = dialogNodeNode.GetAttribute("name", "");
			// Text, follow-up and speaker default to null; because SaveDialogNode skips empty
			// values, an empty string saved from here comes back as null.
			dialogNode.Text = dialogNodeNode.GetAttribute("text", null);
			dialogNode.FollowUp = dialogNodeNode.GetAttribute("followup", null);
			dialogNode.Speaker = dialogNodeNode.GetAttribute("speaker", null);
			foreach (IGraphSerializer node in dialogNodeNode.GetChildNodes(this.TRANSITION_NODE_NAME))
			{
				Transition transition = this.LoadTransition(node);
				dialogNode.AddTransition(transition);
			}
			// The path selects the action elements inside the onEnter container, and FromXml is
			// called even when that container is absent.
			dialogNode.OnEnterActions = ActionFactory.FromXml(dialogNodeNode.GetChildNodes(this.ON_ENTER_ACTIONS_NODE_NAME + "/action"), true);
			dialogNode.OnLeaveActions = ActionFactory.FromXml(dialogNodeNode.GetChildNodes(this.ON_LEAVE_ACTIONS_NODE_NAME + "/action"), true);
			return dialogNode;
		}

		private Transition LoadTransition(IGraphSerializer transitionNode)
        {
            // A transition with no active attribute loads as active, and one with no id gets 0.
            return new Transition
            {
                Id = transitionNode.GetAttribute<int>("id", 0),
                Active = transitionNode.GetAttribute<bool>("active", true),
                TargetNode = transitionNode.GetAttribute("target", ""),
                Text = transitionNode.GetAttribute("text", ""),
                Actions = ActionFactory.FromXml(transitionNode.GetChildNodes(this.TRANSITION_ACTIONS_NODE_NAME + "/action"), true)
            };
        }

		private void SaveDialog(Dialog dialog, IGraphSerializer dialogNode)
		{
			dialogNode.SetAttribute("exhausted", dialog.Exhausted);
			dialogNode.SetAttribute("name", dialog.Name);
			dialogNode.SetAttribute("start", dialog.StartNodeName);
			// The current attribute is written only when set, matching the HasAttribute check in
			// LoadDialog.
			if (dialog.CurrentNodeName != null)
			{
				dialogNode.SetAttribute("current", dialog.CurrentNodeName);
			}
			foreach (DialogNode dialogNode2 in dialog.Nodes)
			{
				IGraphSerializer node = dialogNode.CreateChildNode(this.DIALOG_NODE_NODE_NAME);
				this.SaveDialogNode(dialogNode2, node);
			}
		}

		private void SaveDialogNode(DialogNode dialogNode, IGraphSerializer dialogNodeNode)
		{
			dialogNodeNode.SetAttribute("name", dialogNode.Name);
			if (!string.IsNullOrEmpty(dialogNode.FollowUp))
			{
				dialogNodeNode.SetAttribute("followup", dialogNode.FollowUp);
			}
			if (!string.IsNullOrEmpty(dialogNode.Text))
			{
				dialogNodeNode.SetAttribute("text", dialogNode.Text);
			}
			if (!string.IsNullOrEmpty(dialogNode.Speaker))
			{
				dialogNodeNode.SetAttribute("speaker", dialogNode.Speaker);
			}
			// Each action list gets its container element only when non-null, and LoadDialogNode
			// reads the same onEnter/onLeave names followed by /action.
			if (dialogNode.OnEnterActions != null)
			{
				IGraphSerializer element = dialogNodeNode.CreateChildNode(this.ON_ENTER_ACTIONS_NODE_NAME);
				ActionFactory.Save(dialogNode.OnEnterActions, element);
			}
			if (dialogNode.OnLeaveActions != null)
			{
				IGraphSerializer element2 = dialogNodeNode.CreateChildNode(this.ON_LEAVE_ACTIONS_NODE_NAME);
				ActionFactory.Save(dialogNode.OnLeaveActions, element2);
			}
			foreach (Transition transition in dialogNode.Transitions)
			{
				IGraphSerializer node = dialogNodeNode.CreateChildNode(this.TRANSITION_NODE_NAME);
				this.SaveTransition(transition, node);
			}
		}

		private void SaveTransition(Transition transition, IGraphSerializer transitionNode)
        {
            transitionNode.SetAttribute("id", transition.Id);
            transitionNode.SetAttribute("active", transition.Active);
            // Target and text are always written, even when empty, unlike the node's optional text
            // attributes.
            transitionNode.SetAttribute("target", transition.TargetNode);
            transitionNode.SetAttribute("text", transition.Text);
            if (transition.Actions != null)
            {
                IGraphSerializer element = transitionNode.CreateChildNode(this.TRANSITION_ACTIONS_NODE_NAME);
                ActionFactory.Save(transition.Actions, element);
            }
        }

		private DialogRepository _repository;

		/// <summary>
		/// These element names are shared by the load and save paths; changing one renames it in
		/// both directions, and data saved under the old name is no longer found on load.
		/// </summary>
		private string DIALOG_NODE_NAME = "dialog";

		private string DIALOG_NODE_NODE_NAME = "node";

		private string TRANSITION_NODE_NAME = "transition";

		private string ON_ENTER_ACTIONS_NODE_NAME = "onEnter";

		private string ON_LEAVE_ACTIONS_NODE_NAME = "onLeave";

		private string TRANSITION_ACTIONS_NODE_NAME = "actions";
	}
}
