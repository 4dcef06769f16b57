using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Dialogs
{
	/// <summary>
	/// One step of a dialog: speaker text, enter and leave actions, and the transitions to the next
	/// nodes.
	/// </summary>
	public class DialogNode
	{
		/// <summary>
		/// Name of the dialog
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Name of the speaker
		/// </summary>
		public string Speaker { get; set; }

		/// <summary>
		/// Actual text of the node
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Follow-up node for immediate change
		/// </summary>
		public string FollowUp { get; set; }

		/// <summary>
		/// Actions when entering this node
		/// </summary>
		public ActionCollection OnEnterActions { get; set; }

		/// <summary>
		/// Actions when leaving this node
		/// </summary>
		public ActionCollection OnLeaveActions { get; set; }

		private readonly List<Transition> _transitions;

		/// <summary>
		/// Empty constructor
		/// </summary>
		public DialogNode()
		{
			_transitions = new List<Transition>();
		}

		/// <summary>
		/// Adds the given transition
		/// </summary>
		/// <param name="transition">Transition</param>
		public void AddTransition(Transition transition)
		{
			_transitions.Add(transition);
		}

		/// <summary>
		/// Returns all transitions for this node
		/// </summary>
		public IEnumerable<Transition> Transitions
		{
			get { return _transitions; }
		}

		/// <summary>
		/// Evaluated lazily, so each enumeration reflects each transition's Active flag at that
		/// moment.
		/// </summary>
		public IEnumerable<Transition> ActiveTransitions
		{
			get
			{
				return _transitions.Where(t => t.Active);
			}
		}
		
		/// <summary>
		/// Removes the given transition
		/// </summary>
		/// <param name="transition">Transition</param>
		public void RemoveTransition(Transition transition)
		{
			_transitions.Remove(transition);
		}

		/// <summary>
		/// Resets all transitions of this node (thus clearing all possible triggers)
		/// </summary>
		public void Reset()
		{
			// Reset runs on every transition, active or not.
			foreach (Transition t in Transitions)
			{
				t.Reset();
			}
		}
	}
}
