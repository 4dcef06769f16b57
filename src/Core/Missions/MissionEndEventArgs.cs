/*
 * Wraps an IMissionEnd in EventArgs so event handlers can receive it.
 */
using static GalsaNia.BW.Game.Core.Missions.Mission;
using System;

namespace GalsaNia.BW.Game.Core.Missions
{
	public class MissionEndEventArgs : EventArgs
	{
		public IMissionEnd MissionEnd;

		public MissionEndEventArgs(IMissionEnd missionEnd)
		{
			MissionEnd = missionEnd;
		}
	}
}
