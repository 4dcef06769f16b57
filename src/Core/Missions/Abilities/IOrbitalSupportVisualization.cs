namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
    /// <summary>
    /// Shows an orbital drop or extraction and completes it through OrbitalSupport when it is done.
    /// </summary>
    public interface IOrbitalSupportVisualization
    {
        void DropSquad(OrbitalDropSquad dropSquad);

        void Extract(OrbitalExtraction extraction);
    }
}
