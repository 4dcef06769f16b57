using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Game
{
	/// <summary>
	/// The current map's texts, token to (language to text), open for editing.
	/// </summary>
	public interface IConfigurableMapTranslationManager
	{
		Dictionary<string, Dictionary<string, string>> TextsByLanguageByKey { get; }
	}
}
