/*
 * Checks how generation shapes and paints the terrain reached through TerrainModifier. It covers
 * leaving things unchanged when there is no terrain, raising heights only near terrain areas,
 * paint weights that sum to one, and how the Progress value moves as texels are finished. Each
 * test starts from a fresh seed-7 scene and runs GenerateAsync through StartCoroutine before
 * reading the terrain data.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DungeonGenerator.Tests
{
    public class TerrainTests
    {
        private readonly Generator generator = Example.Program.CreateScene(7, Generator.EnvironmentType.ThreeDimensional);

        private TerrainModifier Modifier
        {
            get { return generator.GetComponent<TerrainModifier>(); }
        }

        /// <summary>
        /// Reads through Modifier on every access, so a terrainData that a test swaps in is the one
        /// checked.
        /// </summary>
        private TerrainData Data
        {
            get { return Modifier.terrain.terrainData; }
        }

        [Fact]
        public void GenerateAsync_WithoutTerrain_LeavesTheTerrainAsItWas()
        {
            Terrain terrain = Modifier.terrain;
            // The terrain stays in a local so it can still be checked after the modifier drops its
            // reference.
            Modifier.terrain = null;

            generator.StartCoroutine(generator.GenerateAsync(true));

            Assert.Equal(0, terrain.transform.position.y);
            Assert.All(terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight).Cast<float>(), height => Assert.Equal(0, height));
        }

        [Fact]
        public void GenerateHeights_RaisesOnlyUnderTheAreasAndTheirSmoothingBorder()
        {
            generator.StartCoroutine(generator.GenerateAsync(true));

            Vector3 corner = Modifier.terrain.transform.position;
            float samplesPerUnit = Data.heightmapWidth / Data.size.x;
            // One sample's width is added to the smoothing distance. For example, a distance of 5
            // with 2 samples per unit gives 5.5.
            float border = Modifier.smoothingDistance + 1 / samplesPerUnit;
            float[,] heights = Data.GetHeights(0, 0, Data.heightmapWidth, Data.heightmapHeight);
            for (int y = 0; y < Data.heightmapHeight; y++)
            {
                for (int x = 0; x < Data.heightmapWidth; x++)
                {
                    float worldX = corner.x + x / samplesPerUnit;
                    float worldZ = corner.z + y / samplesPerUnit;
                    // Heights are indexed [row, column], so y follows world z and x follows world
                    // x.
                    Assert.True(heights[y, x] == 0 || generator.terrainAreas.Any(area =>
                        worldX >= area._left - border && worldX <= area._right + border &&
                        worldZ >= area._bottom - border && worldZ <= area._top + border),
                        "raised at " + worldX + ", " + worldZ);
                }
            }
        }

        [Theory]
        [InlineData(3)]
        [InlineData(2)]
        public void PaintTerrain_WeightsAtEachTexelAddUpToOne(int layers)
        {
            // Replacing the data gives the theory one run with three layers and one with two.
            Modifier.terrain.terrainData = new TerrainData(257, 128, layers, Data.size);

            generator.StartCoroutine(generator.GenerateAsync(true));

            float[,,] splat = Data.GetAlphamaps(0, 0, Data.alphamapWidth, Data.alphamapHeight);
            for (int y = 0; y < Data.alphamapHeight; y++)
            {
                for (int x = 0; x < Data.alphamapWidth; x++)
                {
                    float sum = 0;
                    for (int i = 0; i < layers; i++)
                    {
                        sum += splat[y, x, i];
                    }

                    Assert.Equal(1, sum, 4);
                }
            }
        }

        [Fact]
        public void Progress_CountsTheTexelsToPaint_AndReadsZeroOnceAllArePainted()
        {
            generator.StartCoroutine(generator.GenerateAsync(true));
            // After a full run with shaping, every texel is painted and Progress reads zero.
            Assert.Equal(0, generator.Progress);

            // Without terrain shaping the texels are counted but none is painted.
            generator.StartCoroutine(generator.GenerateAsync(false));
            // One row of texels out of alphamapHeight rows reads as 1/alphamapHeight. For example,
            // 512 rows give about 0.00195.
            generator.FinishStep(Data.alphamapWidth);
            Assert.Equal(1f / Data.alphamapHeight, generator.Progress, 5);
            // Finishing the remaining rows brings the total to every texel, and Progress then
            // reads zero again.
            generator.FinishStep(Data.alphamapWidth * (Data.alphamapHeight - 1));
            Assert.Equal(0, generator.Progress);
        }
    }
}
