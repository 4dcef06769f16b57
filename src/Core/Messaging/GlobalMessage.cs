/*
 * Plain data for a global message: its id and text key; start date, expiry date and target
 * version, all as strings; and its text and header.
 */
using System;

namespace GalsaNia.BW.Game.Core.Messaging
{
	public class GlobalMessage
	{
		public int id;
		public String text_key;
		public String start_date;
		public String exp_date;
		public String target_version;
		public String text;
		public String header;
	}
}
