namespace GalsaNia.BW.Game.Core.Terrain
{
    /// <summary>
    /// Street ids as the street layer stores them; 0 is a field without a street.
    /// </summary>
    public static class Street
    {
        public const int None = 0;
    }
}
