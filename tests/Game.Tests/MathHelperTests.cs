/*
 * Checks that Scrambler.Scramble repeats its value for the same pair of integers, differs for
 * another pair, and stays between 0 and 1 for a hundred pairs.
 */
using GalsaNia.BW.Game.Unity.MathUtils;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    public class MathHelperTests
    {
        [Fact]
        public void ScrambleIsRepeatableAndInTheUnitRange()
        {
            float a = Scrambler.Scramble(3, 7);
            Assert.Equal(a, Scrambler.Scramble(3, 7));
            Assert.NotEqual(a, Scrambler.Scramble(7, 3 + 1));
            for (int i = 0; i < 100; i++)
                Assert.InRange(Scrambler.Scramble(i, -i), 0f, 1f);
        }
    }
}
