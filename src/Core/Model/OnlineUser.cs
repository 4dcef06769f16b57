/*
 * Data record for an online user, with a helper that turns avatar_id into three image indices.
 */
using System;

namespace GalsaNia.BW.Game.Core.Model
{
	public class OnlineUser
	{
		public String name;
		public int userId;
		public String avatar_id;
		public string registered;
		public string last_login;
		public string realname;
		public string hometown;
		public string languages;


		public int[] getAvatarIdArray()
		{

			var core = GameApplication.Instance.Community;
			var avatarids = new[] { 1, 1, 1 };
			// avatar_id is read as three ';'-separated integers, so "2;5;3" gives [2,5,3]. A null
			// value, fewer than three parts or any parse failure resets all three to 1.
			try
			{
				var strarray = avatar_id.Split(new[] { ';' });
				avatarids[0] = int.Parse(strarray[0]);
				avatarids[1] = int.Parse(strarray[1]);
				avatarids[2] = int.Parse(strarray[2]);
			}
			catch (Exception)
			{
				avatarids[0] = 1;
				avatarids[1] = 1;
				avatarids[2] = 1;
			}

			// Each index above the community's image count for its layer falls back to 1.
			if (avatarids[0] > core.backgroundImageCount)
			{
				avatarids[0] = 1;
			}

			if (avatarids[1] > core.motiveImageCount)
			{
				avatarids[1] = 1;
			}

			if (avatarids[2] > core.foregroundImageCount)
			{
				avatarids[2] = 1;
			}

			return avatarids;
		}

	}

}
