/*
 * Relays a unit's visual requests to any view listening through events: special animations, hide
 * status, failed moves and failed actions. Each raise method builds its event args from the
 * container's unit or from the given reason. When nobody has subscribed, every path except the
 * animation one does nothing.
 */
using System;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Unity;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
	public class VisualisationModule : Module
	{
		public event EventHandler<SpecialAnimationEventArgs> VisualizeSpecialAnimation;
		public event EventHandler<VisualizeHideStatusEventArgs> VisualizeHideStatus;
	
		/// <summary>
		/// The args are built before the listener check because both branches need them.
		/// </summary>
		public void PlaySpecialAnimation(string animationName, bool playInstantly)
		{
			var e = new SpecialAnimationEventArgs(animationName, Container.Unit, playInstantly);
			if (VisualizeSpecialAnimation != null)
			{
				VisualizeSpecialAnimation(this, e);
			}
			else
			{
				// With no listener, the same args go straight to the unit's OnOrderVisualized, so
				// the unit still gets the request without a view attached.
				Container.Unit.OnOrderVisualized(e);
			}
		}

		public void OnVisualizeHideStatus(bool state)
		{
			if (VisualizeHideStatus != null)
			{
				VisualizeHideStatus(this, new VisualizeHideStatusEventArgs(Container.Unit, state));
			}
		}

		public event EventHandler<FailedMoveEventArgs> MoveFailed;

		public class FailedMoveEventArgs : EventArgs
		{
			public readonly InvalidHexReason Reason;

			public FailedMoveEventArgs(InvalidHexReason reason)
			{
				Reason = reason;
			}
		}

		internal void FireFailedMove(InvalidHexReason invalidHexReason)
		{
			if (MoveFailed != null)
				MoveFailed(this, new FailedMoveEventArgs(invalidHexReason));
		}

		public event EventHandler<FailedActionEventArgs> ActionFailed;

		public class FailedActionEventArgs : EventArgs
		{
			public readonly CannotInteractReason Reason;

			public FailedActionEventArgs(CannotInteractReason reason)
			{
				Reason = reason;
			}
		}

		internal void FireFailedAction(CannotInteractReason cannotInteractReason)
		{
			if (ActionFailed != null)
				ActionFailed(this, new FailedActionEventArgs(cannotInteractReason));
		}
	}
}
