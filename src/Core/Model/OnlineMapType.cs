namespace GalsaNia.BW.Game.Core.Model
{
    /// <summary>
    /// The kind of a map shared online. Uploads leave it unset, so Multiplayer comes first.
    /// </summary>
    public enum OnlineMapType
    {
        Multiplayer,
        Challenge
    }
}
