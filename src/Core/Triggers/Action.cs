/*
 * Base for trigger actions: Execute does the work, RegisterWithGame and UnregisterFromGame are
 * optional hooks, and disposal follows the standard pattern with a finalizer.
 */
using System;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Triggers
{
	/// <summary>
	/// Hierraschie aus der Bedingungen und Aktionen bestehen können
	/// </summary>
	public abstract class Action : IDisposable
	{
		/// <summary>
		/// Makes Dispose(bool) run its body once, however often Dispose or the finalizer calls it.
		/// </summary>
		[NonSerialized]
		bool _disposed = false;

		public abstract void Execute(IEventContext e);

		public virtual void RegisterWithGame(GameInstance game)
		{
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool explicitCall)
		{
			if (_disposed) return;

			_disposed = true;
		}

		~Action()
		{
			Dispose(false);
		}

		public virtual void UnregisterFromGame()
		{
		}
		#endregion
	}
}
