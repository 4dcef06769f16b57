/*
 * Event argument carrying the OnlineProfile that an event refers to, in a public field.
 */
using System;
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.Community
{
	public class ProfileEventArgs : EventArgs
    {
		public ProfileEventArgs(OnlineProfile profile)
		{
			this.Profile = profile;
		}

		public OnlineProfile Profile;
	}
}
