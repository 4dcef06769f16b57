/*
 * Data record for an online game, with ids, players, round and turn counters, and timestamps. The
 * state is stored as a string, while the State enum lists open, running and ended.
 */
using System;

namespace GalsaNia.BW.Game.Core.Model
{
	public class OnlineGameDescriptor
	{
		public enum State
		{
			open,
			running,
			ended
		}

		public int gameId { get; set; }

		public int mapId { get; set; }

		public string mapGuid { get; set; }

		public string name { get; set; }

		public int ownerId { get; set; }

		public int currentRound { get; set; }

		public int currentTurn { get; set; }

		public int nextplayerId { get; set; }

		public OnlineGamePlayer[] players { get; set; }

		public string state { get; set; }

		public DateTime created { get; set; }

		public DateTime updated { get; set; }

		public DateTime turnStarted { get; set; }

		public int maxResponseTime { get; set; }

		public Guid GetMapGuid()
		{
			// A missing or empty mapGuid gives Guid.Empty; a malformed string makes the Guid
			// constructor throw FormatException.
			if (string.IsNullOrEmpty(mapGuid))
				return Guid.Empty;

			return new Guid(mapGuid);
		}
	}
}
