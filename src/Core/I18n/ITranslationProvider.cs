namespace GalsaNia.BW.Game.Core.I18n
{
    /// <summary>
    /// A source of texts besides the language files, such as the current map's own texts.
    /// </summary>
    public interface ITranslationProvider
    {
        /// <summary>
        /// The text for the token in the language (or the fallback language); null for an
        /// unknown token.
        /// </summary>
        string Translate(string token, string language, string fallbackLanguage);
    }
}
