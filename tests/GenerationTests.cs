/*
 * Checks one dungeon built from seed 7 in three dimensions: how large its rooms and other areas
 * are, the grid of cells and their neighbour links, the connections between cells, the start and
 * end rooms, and the pieces left under the root. Each test gets its own generator from the field
 * below, because xUnit creates a new instance of the class for each test, so the regeneration test
 * cannot disturb the others. Pieces are found by their names through Scene.Pieces and traced back
 * to cells through Scene.CellOf, which reads the cell ID at the end of each name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DungeonGenerator.Tests
{
    /// <summary>
    /// The layout and the pieces of one generated dungeon, which has level steps, stairs and doors.
    /// </summary>
    public class GenerationTests
    {
        private readonly Generator generator = Scene.Generated(7);

        /// <summary>
        /// Subtracts the remainder to move a value onto a multiple of size. For example, Snap(13.5,
        /// 4) is 13.5 - 1.5 = 12. For negative values, % keeps the sign, so Snap(-3, 4) is -3 -
        /// (-3) = 0, which moves toward zero rather than down.
        /// </summary>
        private static float Snap(float value, float size)
        {
            return value - value % size;
        }

        [Fact]
        public void Rooms_AreTheLargestAreas_AndNoTwoOverlap()
        {
            // The smallest room sets the upper bound that every non-room area must stay at or
            // under.
            float smallestRoom = generator.rooms.Min(room => room.getArea());

            Assert.All(generator.areas, area => Assert.True(area.getArea() <= smallestRoom));
            // The halved shifts leave overlaps of a few thousandths, which GetOverlappingCell settles.
            Assert.All(generator.rooms, room => Assert.DoesNotContain(generator.rooms, other => other != room && other.touches(room, -0.01f)));
        }

        [Fact]
        public void Cells_HoldEachGridSquareOnce_AndLinkToTheCellsBesideThem()
        {
            // Matches exact float coordinates. Find returns null where no cell lies, so a border
            // cell's missing neighbour is matched by its null link.
            Func<float, float, Cell> at = (x, z) => generator.cells.Find(cell => cell.x == x && cell.z == z);

            // Only (x, z) is compared, so two cells on the same square fail the test even when
            // they sit on different levels.
            Assert.Equal(generator.cells.Count, generator.cells.Select(cell => (cell.x, cell.z)).Distinct().Count());
            Assert.All(generator.cells, cell =>
            {
                // Each neighbour lies one cell width or height away. For example, a 4-wide cell at
                // x = 8 must link left to the cell at x = 4.
                Assert.Same(at(cell.x - cell.width, cell.z), cell.leftCell);
                Assert.Same(at(cell.x + cell.width, cell.z), cell.rightCell);
                Assert.Same(at(cell.x, cell.z - cell.height), cell.bottomCell);
                Assert.Same(at(cell.x, cell.z + cell.height), cell.topCell);
            });
        }

        [Fact]
        public void Rooms_KeepTheSquaresWhereTheirCorridorsStart()
        {
            Assert.All(generator.rooms, room =>
            {
                // Single fails both when no cell sits on the snapped centre and when two do. For
                // example, a centre x of 13.5 with a grid size of 4 picks the cell at x = 12.
                Cell centre = generator.cells.Single(cell =>
                    cell.x == Snap((float)room.getCenterX(), generator.gridCellSize.x) &&
                    cell.z == Snap((float)room.getCenterY(), generator.gridCellSize.z));
                Assert.Same(room, centre.area);
            });
        }

        [Fact]
        public void Connections_DoorsOnlyFromAreasAndRoomsToCorridorsOnOneLevel_StairsAndHalfWallsOnlyAcrossAStep()
        {
            // Pairs each connection with the cell that holds it, because the connection's own cell
            // field names the cell at its other end.
            List<Tuple<Cell, Connection>> connections = generator.cells.SelectMany(cell => cell.connections.Select(connection => Tuple.Create(cell, connection))).ToList();

            // These three Contains checks stop the Assert.All below from passing with nothing to
            // check when no doors or stairs exist.
            Assert.Contains(connections, pair => pair.Item2.type == Cell.ConnectionType.Door && pair.Item1.type == Area.Type.Area);
            Assert.Contains(connections, pair => pair.Item2.type == Cell.ConnectionType.Door && pair.Item1.type == Area.Type.Room);
            Assert.Contains(connections, pair => pair.Item2.type == Cell.ConnectionType.Stairs);
            Assert.All(connections, pair =>
            {
                Cell cell = pair.Item1;
                Connection connection = pair.Item2;
                // A door leads from a room or area cell into a corridor cell, never from a
                // corridor outward.
                if (connection.type == Cell.ConnectionType.Door)
                {
                    Assert.NotEqual(Area.Type.Corridor, cell.type);
                    Assert.Equal(Area.Type.Corridor, connection.cell.type);
                }

                bool step = connection.type == Cell.ConnectionType.Stairs || connection.type == Cell.ConnectionType.HalfWall;
                // Stairs and half walls must change level, and every other connection type must
                // stay on one level.
                Assert.Equal(step, connection.cell.level != cell.level);
            });
        }

        [Fact]
        public void StartAndEnd_AreTheFarthestPairOfRooms()
        {
            // Uses squared distance between the centres. Leaving out the square root keeps the
            // order, so the maximum still picks the farthest pair.
            Func<Area, Area, double> distance = (a, b) => Math.Pow(a.getCenterX() - b.getCenterX(), 2) + Math.Pow(a.getCenterY() - b.getCenterY(), 2);

            // Includes each room paired with itself and both orders of every pair. These only
            // repeat values and leave the maximum unchanged.
            double farthest = generator.rooms.SelectMany(a => generator.rooms.Select(b => distance(a, b))).Max();

            // Comparing the distance, not the rooms, lets any equally distant pair pass.
            Assert.Equal(farthest, distance(generator.startRoom, generator.endRoom), 2);
        }

        [Fact]
        public void Walls_StandOnEveryOpenSideOfARoomCell_ButItsDoorway()
        {
            // Groups walls by cell, with each wall's yaw rounded to whole degrees so that a value
            // such as 89.9999 still matches 90.
            ILookup<Cell, float> wallFacings = Scene.Pieces(generator, "Wall").ToLookup(wall => Scene.CellOf(generator, wall), wall => (float)Math.Round(wall.transform.rotation.eulerAngles.y));

            Assert.All(generator.cells.Where(cell => cell.type == Area.Type.Room), cell =>
            {
                List<float> facings = wallFacings[cell].ToList();
                // A door side must have no wall facing that way, and an open side without a door
                // must have one. A side shared with a cell of the same type needs nothing.
                Action<Cell, float, string> side = (neighbour, facing, name) =>
                {
                    bool door = cell.connections.Any(connection => connection.type == Cell.ConnectionType.Door && connection.cell == neighbour);
                    // A side is open when there is no neighbour or when the neighbour is of
                    // another type, such as a corridor beside a room.
                    bool open = neighbour == null || neighbour.type != cell.type;
                    Assert.True(door ? !facings.Contains(facing) : !open || facings.Contains(facing), name + " of cell " + cell.ID);
                };
                // Left maps to yaw 0, right to 180, bottom to 270 and top to 90, the same angles
                // the door test expects.
                side(cell.leftCell, 0, "left");
                side(cell.rightCell, 180, "right");
                side(cell.bottomCell, 270, "bottom");
                side(cell.topCell, 90, "top");
            });
        }

        [Fact]
        public void Doors_StandOnTheirCellFacingTheOtherAreaOnTheirSide()
        {
            Dictionary<Spawner.Side, float> facings = new Dictionary<Spawner.Side, float> { { Spawner.Side.Left, 0 }, { Spawner.Side.Right, 180 }, { Spawner.Side.Bottom, 270 }, { Spawner.Side.Top, 90 } };
            // Doors are the spawners whose node list is the Door emitter's list itself, compared
            // by reference. Single fails if the theme has no Door emitter or more than one.
            List<Spawner> doors = Enumerable.Range(0, generator.root.childCount).Select(i => generator.root.GetChild(i).GetComponent<Spawner>())
                .Where(spawner => spawner != null && spawner.nodes == generator.themeAsset.emitters.Single(emitter => emitter.label == "Door").nodes).ToList();

            // Any side that is not left, right or bottom, including None, is read as top.
            Func<Spawner, Cell> beyond = door => door.side == Spawner.Side.Left ? door.cell.leftCell : door.side == Spawner.Side.Right ? door.cell.rightCell : door.side == Spawner.Side.Bottom ? door.cell.bottomCell : door.cell.topCell;

            // At least one top door must face a lower neighbour, so a door across a level step is
            // covered.
            Assert.Contains(doors, door => door.side == Spawner.Side.Top && beyond(door).level < door.cell.level);
            Assert.All(doors, door =>
            {
                // The door stands exactly at its cell's position, with no shift toward the side it
                // faces.
                Assert.Equal(door.cell.getPosition(), door.transform.position);
                Assert.Equal(facings[door.side], (float)Math.Round(door.transform.rotation.eulerAngles.y));
                // A door with no neighbour on its side makes beyond return null, and this line
                // then fails the test.
                Assert.NotSame(door.cell.area, beyond(door).area);
            });
        }

        [Fact]
        public void Markers_OneStartAndOneEndInTheirRooms_AndOneCentreForEachAreaWithCells()
        {
            // Single fails if the start marker is missing or repeated. The marker's cell must also
            // lie in the start room.
            Assert.Same(generator.startRoom, Scene.CellOf(generator, Scene.Pieces(generator, "Start").Single()).area);
            Assert.Same(generator.endRoom, Scene.CellOf(generator, Scene.Pieces(generator, "End").Single()).area);
            List<Area> centred = Scene.Pieces(generator, "Center").Select(centre => Scene.CellOf(generator, centre).area).ToList();
            Assert.Equal(centred.Count, centred.Distinct().Count());
            // Both ID lists are sorted, so only membership counts. Every area that owns a cell has
            // a centre marker, and no marker stands in an area without cells.
            Assert.Equal(generator.cells.Select(cell => cell.area.ID).Distinct().OrderBy(id => id), centred.Select(area => area.ID).OrderBy(id => id));
        }

        [Fact]
        public void Generate_AgainLeavesOnlyTheNewPiecesUnderRoot()
        {
            List<Transform> first = Enumerable.Range(0, generator.root.childCount).Select(i => generator.root.GetChild(i)).ToList();

            generator.Generate();

            List<Transform> second = Enumerable.Range(0, generator.root.childCount).Select(i => generator.root.GetChild(i)).ToList();
            Assert.Equal(first.Count, second.Count);
            // Disjoint lists show that every piece from the first run left the root. Equal counts
            // alone would not show that.
            Assert.Empty(first.Intersect(second));
        }
    }
}
