/*
 * Holds per-map translation texts as key → language → text and serves them through
 * ITranslationProvider. The nested loader fills and writes that table from a graph serializer.
 * LoadMap replaces the whole table with a fresh dictionary, so texts from a previous map never
 * survive a load, and SaveMap writes the same structure back out. Lookups go through the explicit
 * interface implementation, so callers must hold the manager as ITranslationProvider to translate.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Game
{
	public class MapTranslationManager : ITranslationProvider, IConfigurableMapTranslationManager
	{
		#region Dictionary<string, Dictionary<string, string>> TextsByLanguageByKey

		Dictionary<string, Dictionary<string, string>> IConfigurableMapTranslationManager.TextsByLanguageByKey
		{
			get { return _textsByLanguageByKey; }
		}

		private Dictionary<string, Dictionary<string, string>> _textsByLanguageByKey;

		#endregion

		#region initialization

		public MapTranslationManager()
		{
			_textsByLanguageByKey = new Dictionary<string, Dictionary<string, string>>();
		}

		#endregion

		#region adapters

		/// <summary>
		/// Returns null when the key is unknown or has no languages. Otherwise it prefers the
		/// requested language, then the fallback, then whichever entry the dictionary enumerates
		/// first. For example, with only "de" stored, a request for "fr" with fallback "en" returns
		/// the "de" text.
		/// </summary>
		string ITranslationProvider.Translate(string token, string language, string fallbackLanguage)
		{
			if (!_textsByLanguageByKey.ContainsKey(token)) {
				return null;
			}

			var byLanguages = _textsByLanguageByKey[token];
			if (!byLanguages.Any()) {
				return null;
			}
			if (byLanguages.ContainsKey(language)) {
				return byLanguages[language];
			}

			if (byLanguages.ContainsKey(fallbackLanguage)) {
				return byLanguages[fallbackLanguage];
			}
			return byLanguages.First().Value;
		}

		#endregion

		#region MapLoader

		public IMapLoader GetMapLoader()
		{
			return new MapLoader(this);
		}

		private class MapLoader : IMapLoader
		{
			#region language constants

			private const string NodeSetTranslationNodes = "translationNodes";
			private const string NodeItemTranslationNode = "translationNode";
			private const string AttributeTranslationNodeName = "key";

			private const string NodeSetLanguages = "languages";
			private const string NodeItemLanguage = "language";
			private const string AttributeLanguageKey = "key";
			private const string AttributeLanguageText = "text";

			#endregion

			private readonly MapTranslationManager _subject;

			public MapLoader(MapTranslationManager subject)
			{
				_subject = subject;
			}

			public void LoadMap(IGraphSerializer element)
			{
				// The new dictionary is assigned to the manager before anything is read, so the
				// old texts are discarded even if reading fails partway.
				var translations = _subject._textsByLanguageByKey = new Dictionary<string, Dictionary<string, string>>();
				var translationNodes = element.GetChildNode(NodeSetTranslationNodes);
				foreach (var translationNode in translationNodes.GetChildNodes(NodeItemTranslationNode)) {
					var key = translationNode.GetAttribute(AttributeTranslationNodeName, "");
					// Add throws ArgumentException on a repeated translation key, and the inner
					// Add does the same for a repeated language within one node, so duplicate
					// entries abort the load.
					translations.Add(key, new Dictionary<string, string>());

					var languages = translationNode.GetChildNode(NodeSetLanguages);
					foreach (var language in languages.GetChildNodes(NodeItemLanguage)) {
						var langKey = language.GetAttribute(AttributeLanguageKey, "");
						var langText = language.GetAttribute(AttributeLanguageText, "");

						translations[key].Add(langKey, langText);
					}
				}
			}

			/// <summary>
			/// Writes the same node layout that LoadMap reads, so a saved table loads back with the
			/// same keys and texts.
			/// </summary>
			public void SaveMap(IGraphSerializer element)
			{
				var translationNodes = element.CreateChildNode(NodeSetTranslationNodes);

				foreach (var key in _subject._textsByLanguageByKey.Keys) {
					var translationNode = translationNodes.CreateChildNode(NodeItemTranslationNode);
					translationNode.SetAttribute(AttributeTranslationNodeName, key);

					var languages = translationNode.CreateChildNode(NodeSetLanguages);
					foreach (var langKey in _subject._textsByLanguageByKey[key].Keys) {
						var language = languages.CreateChildNode(NodeItemLanguage);

						language.SetAttribute(AttributeLanguageKey, langKey);
						language.SetAttribute(AttributeLanguageText, _subject._textsByLanguageByKey[key][langKey]);
					}
				}
			}
		}

		#endregion
	}
}
