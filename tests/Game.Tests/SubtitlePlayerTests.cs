/*
 * Tests that SubtitlePlayer parses lines of begin;end;id, skipping a # line and a malformed line,
 * and reports the id whose span holds the current time.
 */
using System.IO;
using GalsaNia.BW.Game.Unity.Components;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    public class SubtitlePlayerTests
    {
        [Fact]
        public void GivesTheLineWhoseSpanHoldsTheTime()
        {
            var player = new SubtitlePlayer();
            player.Load(new StringReader("# begin;end;id\n0.5; 2.0 ;intro_1\n2.5;4;intro_2\nbroken;line\n"));

            player.SetTime(1f);
            Assert.Equal("intro_1", player.Current);
            // The time goes 1 → 2.2 → 3.2. 1 lies in 0.5–2.0, giving intro_1. 2.2 falls in the gap
            // before 2.5, giving null. 3.2 lies in 2.5–4, giving intro_2.
            player.AddTime(1.2f);
            Assert.Null(player.Current);
            player.AddTime(1f);
            Assert.Equal("intro_2", player.Current);
        }
    }
}
