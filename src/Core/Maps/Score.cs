using System;

namespace GalsaNia.BW.Game.Core.Maps {
    /// <summary>
    /// One high score of a map and when it was made.
    /// </summary>
    public class Score
    {
        public int value;
        public DateTime date;
    }
}
