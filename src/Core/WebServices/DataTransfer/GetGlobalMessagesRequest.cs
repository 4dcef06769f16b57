// ReSharper disable InconsistentNaming

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    /// <summary>
    /// Request payload for global messages, carrying a version string and a language.
    /// </summary>
    public class GetGlobalMessagesRequest
    {
        public string version { get; set; }
        public string language { get; set; }
    }
}
