// Plain stand-in for the Steam client library: no Steam client runs here, so granted
// achievements are kept in memory and logged to the console.
using System;
using System.Collections.Generic;

namespace ManagedSteam
{
	public class Steam
	{
		private Steam()
		{
			Stats = new Stats();
		}

		public event Action<Exception> ExceptionThrown;

		public Stats Stats { get; private set; }

		public static Steam Initialize()
		{
			return new Steam();
		}

		public void Update()
		{
		}
	}

	public class Stats
	{
		private readonly HashSet<string> _pending = new HashSet<string>();

		/// <summary>
		/// The achievements that StoreStats has stored.
		/// </summary>
		public HashSet<string> Stored { get; } = new HashSet<string>();

		public bool SetAchievement(string name)
		{
			_pending.Add(name);
			return true;
		}

		public bool StoreStats()
		{
			foreach (string name in _pending)
			{
				if (Stored.Add(name))
					Console.WriteLine("[Steam stand-in] achievement stored: " + name);
			}
			_pending.Clear();
			return true;
		}
	}
}
