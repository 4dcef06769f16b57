/*
 * Holds one language's display name, text folder and fallback folder, as read by Translator.Init.
 */
namespace GalsaNia.BW.Game.Core.I18n
{
    public class LanguageEntry
    {
        public string Name { get; set; }

        public string Folder { get; set; }

        public string Fallback { get; set; }
    }
}
