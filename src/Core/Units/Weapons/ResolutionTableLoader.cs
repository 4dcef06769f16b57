using System;
using System.Collections.Generic;
using System.IO;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
	/// <summary>
	/// Loads the combat resolution table.
	/// </summary>
	public class ResolutionTableLoader : IManifestLoader
	{
		/// <summary>
		/// Resolution table to fill.
		/// </summary>
		private CombatResolutionTable _table;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionTableLoader"/> class.
		/// </summary>
		/// <param name="table">Resolution table to fill.</param>
		public ResolutionTableLoader(CombatResolutionTable table)
		{
			_table = table;
		}

		/// <summary>
		/// Loads the manifest.
		/// </summary>
		public void LoadManifest(IGraphSerializer resolutionTableElement)
		{
			LoadTable(resolutionTableElement.Text);
		}

		/// <summary>
		/// Loads the table.
		/// </summary>
		/// <returns><c>true</c>, if table was loaded, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		private bool LoadTable(string data)
		{
			// Semicolon-separated: first a header row of defender types, then one row per
			// attacker; the first blank line or the end of data stops reading.
			StringReader reader = new StringReader(data);

			// read defenders type...
			string line = reader.ReadLine();

			char[] sep = new char[] {';'};
			// Empty entries are removed, so the header's first cell must be a placeholder for
			// types[i] to line up with values[i].
			string[] types = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
			line = reader.ReadLine();
			while (!string.IsNullOrEmpty(line))
			{
				// assing values
				string[] values = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);

				// read attackers type
				string attacker = values[0];

				// collect damageranges
				var damageResults = new Dictionary<string, Weapon.DamageRange>();
				for (int i = 1; i < values.Length; i++)
				{
					// "-1" marks a pair with no damage range; it is left out of the attacker's
					// dictionary.
					if (values[i] == "-1") continue;

					// Cells may also collapse as empty entries, shifting later columns onto the
					// wrong defender.
					damageResults[types[i]] = parseDamageRange(values[i]);
				}
				_table.AddToResolutionTable(attacker, damageResults);

				//read next line...
				line = reader.ReadLine();
			}

			return true;
		}

		/// <summary>
		/// Parses the damage range.
		/// </summary>
		/// <returns>The damage range.</returns>
		/// <param name="text">Text.</param>
		private Weapon.DamageRange parseDamageRange(string text)
		{
			// "50" gives 0.5 to 0.5; "20-80" gives 0.2 to 0.8. A leading '-' would be taken as the
			// separator.
			int sep = text.IndexOf('-');
			if (sep < 0)
			{
				float damage = int.Parse(text) / 100.0f;
				return new Weapon.DamageRange(damage, damage);
			}

			// parse values as integers
			float min = int.Parse(text.Substring(0, sep)) / 100.0f;
			float max = int.Parse(text.Substring(sep+1, text.Length-sep-1)) / 100.0f;
			return new Weapon.DamageRange(min, max);
		}
	}
}
