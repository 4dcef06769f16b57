namespace GalsaNia.BW.Game.Core.Triggers
{
	/// <summary>
	/// Names the event that a NamedEvent action raised.
	/// </summary>
	public class NamedEventEventArgs : System.EventArgs
	{
		public NamedEventEventArgs(string eventName)
		{
			Event = eventName;
		}

		public string Event { get; private set; }
	}
}
