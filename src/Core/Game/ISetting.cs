namespace GalsaNia.BW.Game.Core.Game {
    /// <summary>
    /// A setting as the settings file stores it: its name and its value as text.
    /// </summary>
    public interface ISetting {
        string Name { get; }

        string Selection { get; set; }
    }
}
