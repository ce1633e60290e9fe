/*
 * Checks the fixed-point Vector, Map.Mapping between map and screen, and TimeSet against
 * hand-worked numbers, calling them directly with no game running; only the mapping test touches
 * shared state, Global.centreScreen.
 */
using Gateways;
using Microsoft.Xna.Framework;
using Xunit;

namespace Gateways.Tests
{
    /// <summary>Rules of the fixed-point arithmetic and the time sets, which need no window.</summary>
    public class RulesTests
    {
        [Fact]
        public void FixedPointVectorKeepsTilesAndFractions()
        {
            // The tile part rounds down: -0.5 gives tile -1 with fraction 0x8000, half the 16-bit
            // fraction range, while 2.75 keeps tile 2.
            Vector v = new Vector(-0.5f * Vector.MAIN_SCALE, 2.75f * Vector.MAIN_SCALE);
            Assert.Equal(-1, v.MainX);
            Assert.Equal(0x8000, v.FractionX);
            Assert.Equal(2, v.MainY);
            Assert.Equal(new Vector(Vector.One * 2, Vector.One * 3), new Vector(Vector.One, Vector.One * 3 / 2).LongMultiply(2 * Vector.One));
            Vector turned = new Vector(Vector.One, 0);
            turned.Rotate(1);
            Assert.Equal(new Vector(0, Vector.One), turned);
            Assert.Equal(2 * Vector.One, Global.VectorToDist(new Vector(2 * Vector.One, 0)));
        }

        [Fact]
        public void MappingPlacesMapPointsOnScreen()
        {
            Global.centreScreen = new Vector2(640, 360);
            Map.Mapping mapping = new Map.Mapping(new Vector(10 * GameObject.BIG_SCALE, 10 * GameObject.BIG_SCALE), Vector.MAIN_SCALE * 2, 0);
            Vector2 screen = mapping.MapToScreen(new Vector(11 * Global.GRIDSIZE, 10 * Global.GRIDSIZE));
            // At twice the main scale, one grid step right of the mapping's centre lands 64 pixels
            // right of the screen centre, and ScreenToMap takes it back.
            Assert.Equal(new Vector2(640 + 64, 360), screen);
            Assert.Equal(new Vector(11 * Global.GRIDSIZE, 10 * Global.GRIDSIZE), mapping.ScreenToMap(screen));
            // The scale moves only part way, so it ends between the target and its old value.
            mapping.TendScaleTowards(Vector.MAIN_SCALE);
            Assert.InRange(mapping.Scale, Vector.MAIN_SCALE, 2 * Vector.MAIN_SCALE - 1);
        }

        [Fact]
        public void TimeSetJoinsAdjacentRanges()
        {
            TimeSet set = new TimeSet();
            set.AddValue(5);
            set.AddRange(7, 10);
            Assert.False(set.IsSet(6));
            Assert.Equal(5, set.LastActive(6));
            set.AddValue(6);
            Assert.True(set.IsSet(6));
            // Adding 6 joins 5 with 7..10, so below 9 the last unset value is 4.
            Assert.Equal(4, set.LastInactive(9));
            Assert.Null(set.LastActive(4));
            set.ClearBefore(11);
            Assert.False(set.IsSet(8));
            // A range that starts before others and reaches over them takes them in.
            set.AddRange(20, 22);
            set.AddRange(24, 26);
            // 18..25 swallows 20..22 and reaches into 24..26, so 18 through 25 are all set and 17
            // is not.
            set.AddRange(18, 25);
            Assert.Equal(17, set.LastInactive(25));
            set.AddRange(16, 30);
            // Giving 29, not 30, shows that a range's upper bound is not itself set.
            Assert.Equal(29, set.LastActive(40));
        }
    }
}
