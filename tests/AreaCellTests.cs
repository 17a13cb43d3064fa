/*
 * Unit tests that fix how Area and Cell answer geometry and neighbour questions: overlap with and
 * without padding, sort order, ratio and expansion of an area, and which neighbours a cell finds
 * on each side and all around. The cell tests build a small grid through Scene.Grid, then change
 * single cells or links so that exactly one check flips.
 */
using System.Collections.Generic;
using Xunit;

namespace DungeonGenerator.Tests
{
    public class AreaCellTests
    {
        [Fact]
        public void AreaTouches_CountsOnlyOverlap_AndWithPaddingAsksForThatGapOnEverySide()
        {
            Area a = new Area(0, 0, 4, 4);

            // (3, 3) overlaps the square by one unit. (4, 0) and (0, -4) only share an edge, which
            // does not count as touching.
            Assert.True(a.touches(new Area(3, 3, 4, 4)));
            Assert.False(a.touches(new Area(4, 0, 4, 4)));
            Assert.False(a.touches(new Area(0, -4, 4, 4)));
            // With padding 2, a gap of 1 on any of the four sides still counts. The gap of 2 from
            // (6, 0) does not.
            Assert.True(a.touches(new Area(5, 0, 4, 4), 2));
            Assert.True(a.touches(new Area(-5, 0, 4, 4), 2));
            Assert.True(a.touches(new Area(0, 5, 4, 4), 2));
            Assert.True(a.touches(new Area(0, -5, 4, 4), 2));
            Assert.False(a.touches(new Area(6, 0, 4, 4), 2));
        }

        [Fact]
        public void AreaCompareTo_SortsLargerFirst_AndBreaksTiesWithinOneUnitByDistanceFromTheOrigin()
        {
            // The sizes are 16, 4.8 and 4. far and near differ by 0.8, inside the one-unit tie, so
            // distance decides and near comes first from either starting order.
            Area large = new Area(30, 30, 4, 4);
            Area far = new Area(20, 20, 2, 2.4f);
            Area near = new Area(10, 10, 2, 2);
            List<Area> sized = new List<Area> { near, large };
            List<Area> oneWay = new List<Area> { far, near };
            List<Area> otherWay = new List<Area> { near, far };

            sized.Sort();
            oneWay.Sort();
            otherWay.Sort();

            Assert.Same(large, sized[0]);
            Assert.Same(near, oneWay[0]);
            Assert.Same(near, otherWay[0]);
            // The mirrored area ties both ways, which matches a distance taken from the centres,
            // (11, 11) and (-11, -11), and not from the corners.
            Assert.Equal(0, near.CompareTo(new Area(-12, -12, 2, 2)));
            Assert.Equal(0, new Area(-12, -12, 2, 2).CompareTo(near));
        }

        [Fact]
        public void AreaExpandAndRatio()
        {
            Area area = new Area(0, 0, 6, 4);

            // The ratio is the longer side over the shorter, whichever way the area lies: 6 / 4 =
            // 1.5.
            Assert.Equal(1.5, area.getRatio());
            Assert.Equal(1.5, new Area(0, 0, 4, 6).getRatio());
            area.expand(1);
            // expand(1) pushes every side out by one: left 0 to -1, right 6 to 7, bottom 0 to -1,
            // top 4 to 5.
            Assert.Equal(new[] { -1f, 7f, -1f, 5f }, new[] { area.getLeft(), area.getRight(), area.getBottom(), area.getTop() });
        }

        [Fact]
        public void CellTouches_FindsTheNeighbourOnEachSide()
        {
            Cell[,] grid = Scene.Grid(Area.Type.Room);
            Cell centre = grid[1, 1];

            Assert.True(grid[0, 1].touches(centre, Cell.Direction.Left));
            Assert.True(grid[2, 1].touches(centre, Cell.Direction.Right));
            Assert.True(grid[1, 0].touches(centre, Cell.Direction.Bottom));
            Assert.True(grid[1, 2].touches(centre, Cell.Direction.Top));
            Assert.False(grid[0, 1].touches(centre, Cell.Direction.Right));
            // Corner cells of the grid are not side neighbours of the centre.
            Assert.False(grid[0, 0].touches(centre, Cell.Direction.Left));
            Assert.False(grid[2, 2].touches(centre, Cell.Direction.Right));
            Assert.False(grid[2, 0].touches(centre, Cell.Direction.Bottom));
            Assert.False(grid[0, 2].touches(centre, Cell.Direction.Top));
        }

        [Fact]
        public void CellChecks_SpaceTypeAndLevelAround_NeedTheDiagonalsForTheFullCheck()
        {
            Cell[,] grid = Scene.Grid(Area.Type.Room);
            Cell centre = grid[1, 1];
            Assert.True(centre.hasSameTypeFullAround());
            Assert.True(centre.hasSameLevelFullAround());
            // Edge cells are expected to fail hasSpaceAround, while the centre passes both full
            // checks.
            Assert.All(new[] { grid[0, 1], grid[2, 1], grid[1, 0], grid[1, 2] }, edge => Assert.False(edge.hasSpaceAround()));

            // One diagonal changes type and another changes level, but the four side neighbours
            // stay alike. The plain checks therefore pass, and only the full checks, which include
            // diagonals, fail.
            grid[2, 2].type = Area.Type.Corridor;
            grid[0, 0].level = 1;

            Assert.True(centre.hasSameTypeAround());
            Assert.False(centre.hasSameTypeFullAround());
            Assert.True(centre.hasSameLevelAround());
            Assert.False(centre.hasSameLevelFullAround());
            // Cutting the top neighbour's link to the top-left diagonal keeps hasSpaceAround true
            // but fails hasFullSpaceAround. The full check is therefore expected to reach that
            // diagonal through the top neighbour.
            grid[1, 2].leftCell = null;
            Assert.True(centre.hasSpaceAround());
            Assert.False(centre.hasFullSpaceAround());
        }

        [Fact]
        public void CellHasStairs_OnlyWithAStairsConnection()
        {
            Cell cell = new Cell();
            cell.connections.Add(new Connection { type = Cell.ConnectionType.Door });
            Assert.False(cell.hasStairs());

            // A Door connection alone gives false; only a Stairs connection makes hasStairs true.
            cell.connections.Add(new Connection { type = Cell.ConnectionType.Stairs });

            Assert.True(cell.hasStairs());
        }
    }
}
