/*
 * Trigger action that unlocks a help tutorial entry by its id through the application's help
 * manager. The loader below converts it to and from a serializer using the "type" and "tutorialid"
 * attributes.
 */
using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Help;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class UnlockTutorial : Action
	{
		public int TutorialId
		{
			get;
			set;
		}
		public override void Execute(IEventContext e)
		{
			GameApplication.Instance.HelpManager.UnlockTutorialEntry (TutorialId);
		}

		public override string ToString()
		{
			return String.Format("Unlock Tutorial {0}", TutorialId);
		}
	}

	public class UnlockTutorialActionLoader : ILoader<Action>
	{
		public Action Load(IGraphSerializer serializer)
		{
			// Any other type attribute returns null. A missing tutorialid attribute loads as 0.
			if (serializer.GetAttribute("type", "") == "UnlockTutorial")
			{
				return new UnlockTutorial () 
				{ 
					TutorialId = serializer.GetAttribute<int>("tutorialid", 0) 
				};
			}
			return null;
		}
		
		/// <summary>
		/// Writes nothing and returns false for any action that is not an UnlockTutorial.
		/// </summary>
		public bool Save(Action item, IGraphSerializer serializer)
		{
			var condition = item as UnlockTutorial;
			if (condition != null)
			{
				serializer.SetAttribute("type", "UnlockTutorial");
				serializer.SetAttribute("tutorialid", condition.TutorialId);
				return true;
			}
			return false;
		}
		
		public Action CreateNew()
		{
			return new UnlockTutorial();
		}
		
		public string Name
		{
			get { return "Unlock Tutorial Entry"; }
		}
	}
}
