namespace GalsaNia.BW.Game.Core.Maps
{
    /// <summary>
    /// Where a map comes from and how it is played.
    /// </summary>
    public enum MapClassification
    {
        Official,
        OfficialChallenge,
        Custom,
        CustomChallenge,
        Campaign
    }
}
