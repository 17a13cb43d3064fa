/*
 * Runs the dungeon example end to end and checks each feature on its own. The features are layout
 * and seeding, a missing theme, rendering in two dimensions, node emission, fence placement,
 * terrain shaping, theme setup and caching, painted cells, and the demo store's product check.
 * Most tests build a scene through Example.Program.CreateScene or Scene.Generated and inspect the
 * pieces under the generator's root by their names. Output checks go through Scene.Logged, which
 * swaps Console.Out while the action runs, so they compare exact text including the trailing
 * newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using DungeonGeneratorGraph;
using Xunit;

namespace DungeonGenerator.Tests
{
    /// <summary>
    /// One test for each job in JOBS.md, run as the example joins the classes. The tests that
    /// capture standard output are all in this class, so no other test writes to it meanwhile.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Joins each cell's position, type and area ID in list order. Two layouts therefore match
        /// only when the cells also come out in the same order.
        /// </summary>
        private static string Layout(Generator generator)
        {
            return string.Join(";", generator.cells.Select(cell => cell.x + "," + cell.y + "," + cell.z + "," + cell.type + "," + cell.area.ID));
        }

        [Fact]
        public void Generate_LaysOutRoomsCorridorsAndOneFloorForEachCell_TheSameForTheSameSeed()
        {
            Generator generator = Scene.Generated(7);

            Assert.Equal(8, generator.rooms.Count);
            Assert.NotEmpty(generator.corridors);
            // This compares counts only; it does not check that each cell has its own floor.
            Assert.Equal(generator.cells.Count, Scene.Pieces(generator, "Floor").Count);
            // The same seed must give the same string and a different seed a different one, so the
            // layout follows the seed and not leftover state.
            Assert.Equal(Layout(generator), Layout(Scene.Generated(7)));
            Assert.NotEqual(Layout(generator), Layout(Scene.Generated(8)));
        }

        [Fact]
        public void Generate_WithoutTheme_LogsAndBuildsNothing()
        {
            // The scene is built but not generated, so the theme can be removed before the first
            // run.
            Generator generator = Example.Program.CreateScene(7, Generator.EnvironmentType.ThreeDimensional);
            generator.themeAsset = null;

            string log = Scene.Logged(() => generator.Generate());

            // Only the message is printed: no cells are made and nothing is added under the root.
            Assert.Equal("You need attach theme asset" + Environment.NewLine, log);
            Assert.Empty(generator.cells);
            Assert.Equal(0, generator.root.childCount);
        }

        [Fact]
        public void Render_EveryEmitterPlacesPiecesThroughSpawnerCopies_AndTwoDimensionalTurnsRoot()
        {
            Generator generator = Scene.Generated(7, Generator.EnvironmentType.TwoDimensional);

            List<Spawner> spawners = new List<Spawner>();
            // Spawner copies are the root children that carry a Spawner component. Plain pieces
            // are skipped.
            for (int i = 0; i < generator.root.childCount; i++)
            {
                Spawner spawner = generator.root.GetChild(i).GetComponent<Spawner>();
                if (spawner != null)
                {
                    spawners.Add(spawner);
                }
            }

            Assert.All(generator.themeAsset.emitters, emitter =>
            {
                Assert.NotEmpty(Scene.Pieces(generator, emitter.label));
                // Reference equality on the node list ties every emitter to at least one spawner
                // made from it.
                Assert.Contains(spawners, spawner => spawner.nodes == emitter.nodes);
            });
            // Turning the root to 270 degrees about x keeps x, moves z to the screen's y and maps
            // height to negative z. For example, a cell at (8, 2, 12) lands at (8, 12, -2), as the
            // checks on one floor piece below confirm.
            Assert.Equal(270, generator.root.rotation.eulerAngles.x, 3);
            GameObject floor = Scene.Pieces(generator, "Floor")[0];
            Cell cell = Scene.CellOf(generator, floor);
            Assert.Equal(cell.x, floor.transform.position.x, 3);
            Assert.Equal(cell.z, floor.transform.position.y, 3);
            Assert.Equal(-cell.y, floor.transform.position.z, 3);
        }

        [Fact]
        public void EmitNodes_PlacesCountCopiesAtTheNodesPose_AndTheChildEmitterUnderTheLast()
        {
            // Seed 1 and no Generate call: the spawner below is built by hand on an empty root.
            Generator generator = Example.Program.CreateScene(1, Generator.EnvironmentType.ThreeDimensional);
            Emitter childEmitter = ScriptableObject.CreateInstance<Emitter>();
            childEmitter.nodes.Add(Scene.NewNode("Child"));
            Node node = Scene.NewNode("Prop");
            // Asks for two copies. Only the last copy gets the child emitter's piece, as the
            // checks on props[0] and props[1] require.
            node.count = 2;
            node.position = new Vector3(0, 1, 0);
            node.rotation = new Vector3(0, 90, 0);
            node.childEmitter = childEmitter;

            Scene.NewSpawner(generator, new Cell { type = Area.Type.Room }, node).EmitNodes();

            List<Transform> props = Scene.Pieces(generator, "Prop").Select(prop => prop.transform).ToList();
            Assert.Equal(2, props.Count);
            Assert.All(props, prop =>
            {
                Assert.Equal(1, prop.position.y, 3);
                Assert.Equal(90, prop.rotation.eulerAngles.y, 3);
            });
            Assert.Equal(0, props[0].childCount);
            // The child's name ends in cell 0 because the hand-made Cell keeps the default ID of
            // zero.
            Assert.Contains(Enumerable.Range(0, props[1].childCount), i => props[1].GetChild(i).gameObject.name == "Child(Clone) - cell 0");
        }

        [Fact]
        public void Fence_PushesEachFenceHalfACellOutWhereTheCellHasNoNeighbour()
        {
            Generator generator = Scene.Generated(7);
            // Half of the x cell size is used for the z offsets too.
            float half = generator.gridCellSize.x / 2;

            List<GameObject> fences = Scene.Pieces(generator, "Fence");

            Assert.NotEmpty(fences);
            Assert.All(fences, fence =>
            {
                Cell cell = Scene.CellOf(generator, fence);
                Vector3 offset = fence.transform.position - cell.getPosition();
                Assert.NotEqual(Area.Type.Room, cell.type);
                // Exactly one axis is shifted by half a cell, toward a side with no neighbour. For
                // example, with 4-unit cells, a fence 2 units left of its cell needs leftCell to
                // be null.
                Assert.True(
                    (offset.x == -half && offset.z == 0 && cell.leftCell == null) ||
                    (offset.x == half && offset.z == 0 && cell.rightCell == null) ||
                    (offset.z == -half && offset.x == 0 && cell.bottomCell == null) ||
                    (offset.z == half && offset.x == 0 && cell.topCell == null),
                    "fence at " + offset + " from cell " + cell.ID);
            });
        }

        [Fact]
        public void GenerateAsync_WithTerrain_RaisesTheTerrainUnderTheRoomsAndPaintsIt()
        {
            Generator generator = Example.Program.CreateScene(7, Generator.EnvironmentType.ThreeDimensional);
            Terrain terrain = generator.GetComponent<TerrainModifier>().terrain;
            TerrainData data = terrain.terrainData;

            // The asserts read the terrain straight after this call, so they rely on the run
            // having finished by then.
            generator.StartCoroutine(generator.GenerateAsync(true));

            // The terrain's base sits at the dungeon's lowest point, so the room heights below are
            // measured from it.
            Assert.Equal(generator.getLowestPoint(), terrain.transform.position.y);
            // The highest of the largest rooms, which no corridor or other area can top.
            Area room = generator.rooms.OrderByDescending(r => r.level).ThenByDescending(r => r.getArea()).First();
            Vector3 centre = room.getCenterPosition() - terrain.transform.position;
            // Converts a world offset to a heightmap index. For example, 50 units into a 100-unit
            // terrain with 513 samples gives 256.5, which truncates to 256.
            int heightX = (int)(centre.x * data.heightmapWidth / data.size.x);
            int heightZ = (int)(centre.z * data.heightmapHeight / data.size.z);
            // The expected height is the room's level times the vertical cell size, minus the
            // lowest point.
            Assert.Equal(room.level * generator.gridCellSize.y - generator.getLowestPoint(), data.GetHeight(heightX, heightZ), 3);
            float[,,] splat = data.GetAlphamaps(0, 0, data.alphamapWidth, data.alphamapHeight);
            int splatX = (int)(centre.x * data.alphamapWidth / data.size.x);
            int splatZ = (int)(centre.z * data.alphamapHeight / data.size.z);
            // Layer 0 carries full weight at the corner texel, and layer 2 carries it under the
            // room.
            Assert.Equal(1, splat[0, 0, 0]);
            Assert.Equal(1, splat[splatZ, splatX, 2]);
        }

        [Fact]
        public void Theme_InitAddsTheTwelveLabelledEmittersInARow_AndTheCacheKeepsOrReplacesIt()
        {
            ThemeCache cache = new ThemeCache("Assets/Theme.asset");
            cache.AssureTheme();
            Theme theme = cache.theme;

            theme.Init(new Rect(0, 0, 800, 600));

            Assert.Equal(new[] { "Floor", "Wall", "WallSeparator", "HalfWall", "Door", "Stairs", "Fence", "FenceSeparator", "BaseSupport", "Start", "End", "Center" }, theme.emitters.Select(emitter => emitter.label));
            Assert.Equal(Enumerable.Range(0, 12), theme.emitters.Select(emitter => emitter.ID));
            // Traces 440 + 110 × i, which puts the first emitter at x 440 and the twelfth at 1650.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => 440f + i * 110), theme.emitters.Select(emitter => emitter.rectPosition.x));
            // A second AssureTheme keeps the loaded theme, while NewTheme replaces it with an
            // empty one.
            cache.AssureTheme();
            Assert.Same(theme, cache.theme);
            cache.NewTheme();
            Assert.NotSame(theme, cache.theme);
            Assert.Empty(cache.theme.emitters);
        }

        [Fact]
        public void PaintedCell_JoinsTheDungeonWithNeighboursConnectionsAndPieces()
        {
            Generator generator = Scene.Generated(7);
            // A cell on the left edge, so a cell one width further left lands on a free square.
            Cell edge = generator.cells.Find(cell => cell.leftCell == null);
            Area area = new Area(edge.x - edge.width, edge.z, edge.width, edge.height);
            area.ID = 1000;
            area.type = Area.Type.Area;
            // The painted cell takes the edge cell's level and size, so it becomes the edge cell's
            // left neighbour.
            Cell painted = new Cell { ID = 1000, x = edge.x - edge.width, y = edge.y, z = edge.z, width = edge.width, height = edge.height, area = area, type = Area.Type.Area, level = edge.level };
            generator.paintedCells.Add(painted);

            generator.Generate();

            Assert.Contains(generator.cells, cell => cell == painted);
            // Links are set in both directions: the edge cell now points back to the painted cell.
            Assert.Same(painted, painted.rightCell.leftCell);
            Assert.Contains(painted.connections, connection => connection.cell == painted.rightCell);
            Assert.Contains(Scene.Pieces(generator, "Floor"), floor => Scene.CellOf(generator, floor) == painted);
        }

        [Fact]
        public void Fulfill_GrantsOnlyTheExactProductId()
        {
            DemoInventory inventory = new GameObject("Store").AddComponent<DemoInventory>();

            Assert.Equal("You Got Money!" + Environment.NewLine, Scene.Logged(() => inventory.Fulfill("100.gold.coins")));
            // The product ID is matched with its case, so a differently cased ID is rejected and
            // named in the message.
            Assert.Equal("Unrecognized productId \"100.Gold.Coins\"" + Environment.NewLine, Scene.Logged(() => inventory.Fulfill("100.Gold.Coins")));
        }
    }
}
