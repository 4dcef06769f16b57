using System;

namespace GalsaNia.BW.Game.Core.FileRepository
{
    /// <summary>
    /// Reads the bytes of the paths it matches.
    /// </summary>
    public interface IFileRepositoryLoader
    {
        Predicate<string> MatchPath { get; }

        Func<string, byte[]> Load { get; }
    }
}
