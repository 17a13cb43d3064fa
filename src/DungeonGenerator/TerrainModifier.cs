/*
 * Shapes and paints a terrain under the generated layout. Generate needs a Generator on the same
 * object. It moves the terrain to ground height, zeroes the heightmap, and sorts the terrain areas
 * by level. It then raises a ramped plateau under each area and finally paints the splatmap as a
 * coroutine. Heights must come before painting, because painting reads height and steepness.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator
{

    public class TerrainModifier : MonoBehaviour
    {
        //_________________________________________________________
        // PUBLIC VALUES

        public Terrain terrain;
        public float groundLevelHeight = 0;
        public float layoutLevelOffset = 0;
        /// <summary>
        /// This is the ramp width in world units at each area border; smoothingOffset adds margin
        /// outside the ramp.
        /// </summary>
        public float smoothingDistance;
        public float smoothingOffset;
        public AnimationCurve roomElevationCurve;
        public AnimationCurve corridorElevationCurve;
        public float blurDistance;
        [Range(0.0f, 1f)]
        public float blurThreshold;

        //_________________________________________________________
        // PRIVATE VALUES

        private Generator generator;


        private TerrainData terrainData;    //holds a terrain parameters



        public IEnumerator Generate()
        {
            // Without a terrain the coroutine ends having done nothing.
            if (terrain != null)
            {
                //a reference to the generator
                generator = GetComponent<Generator>();

                //move terrain to the desired ground height level
                Vector3 pos = terrain.transform.position;
                pos.y = groundLevelHeight;
                terrain.transform.position = pos;

                terrainData = terrain.terrainData;

                ResetTerrain();
                // Ascending level order, together with the keep-the-higher rule in
                // GenerateHeights, lets higher areas win where areas overlap.
                generator.terrainAreas.Sort();
                GenerateHeights(generator.terrainAreas);
                // Generate finishes only after painting has finished.
                yield return StartCoroutine(PaintTerrain());

            }
        }

        /// <summary>
        /// Set all terrain heights to zero.
        /// </summary>
        private void ResetTerrain()
        {
            float[,] heights = terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight);

            for (int y = 0; y < terrainData.heightmapHeight; y++)
            {
                for (int x = 0; x < terrainData.heightmapWidth; x++)
                {
                    heights[y, x] = 0.0f;
                }
            }

            terrain.terrainData.SetHeights(0, 0, heights);
        }


        private bool isFromSteep(int checkX, int checkY)
        {
            // Scans a square from check - blurDistance up to check + blurDistance - 1; the
            // distance is truncated to an int. A distance of 0 scans nothing and returns false.
            // Any nonzero steepness returns true at once.
            for (int j = checkY - (int)blurDistance; j < (checkY + (int)blurDistance); j++)
            {
                for (int i = checkX - (int)blurDistance; i < (checkX + (int)blurDistance); i++)
                {
                    float normX = (float)j / terrainData.alphamapHeight;
                    float normY = (float)i / terrainData.alphamapWidth;

                    float steepness = terrainData.GetSteepness(normX, normY);
                    if (steepness != 0)
                        return true;
                }
            }

            return false;
        }

        IEnumerator PaintTerrain()
        {
            float[,,] splatmapData = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

            for (int y = 0; y < terrainData.alphamapHeight; y++)
            {
                for (int x = 0; x < terrainData.alphamapWidth; x++)
                {
                    // Normalise x/y coordinates to range 0-1 
                    float yy = (float)y / terrainData.alphamapHeight;
                    float xx = (float)x / terrainData.alphamapWidth;

                    // Sample the height at this location (note GetHeight expects int coordinates corresponding to locations in the heightmap array)
                    float height = terrainData.GetHeight(Mathf.RoundToInt(yy * terrainData.heightmapHeight), Mathf.RoundToInt(xx * terrainData.heightmapWidth));

                    // Calculate the normal of the terrain (note this is in normalised coordinates relative to the overall terrain dimensions)
                    float steepness = terrainData.GetSteepness(yy, xx);

                    // Setup an array to record the mix of texture weights at this point
                    float[] splatWeights = new float[terrainData.alphamapLayers];

                    // && binds before ||. A single layer is always fully weighted; otherwise layer
                    // 0 marks ground at height 0, and with only two layers also flat raised ground.
                    if (terrainData.alphamapLayers > 0 && height == 0 || terrainData.alphamapLayers == 1 || terrainData.alphamapLayers == 2 && steepness == 0)
                    {
                        splatWeights[0] = 1f;
                    }

                    // Any slope adds layer 1, with weight 1 unless the height comes within 1 of
                    // heightmapHeight.
                    if (terrainData.alphamapLayers > 1 && steepness > 0)
                    {
                        splatWeights[1] = Mathf.Clamp01(terrainData.heightmapHeight - height);
                    }

                    if (terrainData.alphamapLayers > 2 && height > 0)
                    {
                        bool blurry = false;

                        // Near a slope the chance of blurring depends on blurThreshold. At 0.3,
                        // any draw from 31 to 99 blurs, about 69 percent; at 1, nothing blurs.
                        // Away from slopes every raised point blurs.
                        if (isFromSteep(x, y))
                        {

                            if ((blurThreshold * 100) < generator.random.Next(0, 100))
                            {
                                blurry = true;
                            }

                        }
                        else blurry = true;


                        if (blurry)
                            splatWeights[2] = 1 - Mathf.Clamp01(steepness * steepness / (terrainData.heightmapHeight / 5.0f));
                        else
                            splatWeights[1] = 1;

                    }

                    // Sum of all textures weights must add to 1, so calculate normalization factor from sum of weights
                    float weightSum = splatWeights.Sum();

                    // Loop through each terrain texture
                    for (int i = 0; i < terrainData.alphamapLayers; i++)
                    {

                        // Normalize so that sum of all texture weights = 1
                        splatWeights[i] /= weightSum;

                        // Assign this point to the splatmap array
                        splatmapData[x, y, i] = splatWeights[i];
                    }
                }

                // Called once per row with the row's sample count. The yield on rows 0, 50, 100
                // and so on spreads the painting over several frames.
                generator.FinishStep(terrainData.alphamapWidth);
                if (y % 50 == 0)
                    yield return null;
            }

            // Finally assign the new splatmap to the terrainData:
            terrainData.SetAlphamaps(0, 0, splatmapData);

        }


        private void GenerateHeights(List<TerrainArea> areas)
        {
            foreach (TerrainArea area in areas)
            {
                // The plateau height comes from the area's level. With the offsets and this
                // object's y all at 0, level 2 and cell height 3 give 6, later divided by the
                // terrain height to normalize it.
                float levelOffsetY = layoutLevelOffset - groundLevelHeight - (transform.position.y - (area.level * generator.gridCellSize.y));
                // This converts the area's corner from world space to terrain-local space.
                Vector3 areaPos = new Vector3(area._left, area.level * generator.gridCellSize.y, area._bottom) - terrain.transform.position;

                Vector3 start = Vector3.zero;
                // Heightmap samples per world unit, averaged over x and z. For example, 513
                // samples over 500 units gives about 1.026.
                float oneCell = (terrainData.heightmapWidth / terrainData.size.x + terrainData.heightmapHeight / terrainData.size.z) / 2;
                // The block starts one ramp width plus offset before the area on both axes, and w
                // and h add that margin on both sides.
                start.x = (areaPos.x - smoothingDistance - smoothingOffset) * oneCell;
                start.y = areaPos.y * oneCell;
                start.z = (areaPos.z - smoothingDistance - smoothingOffset) * oneCell;

                int w = (int)((area.getWidth() + smoothingDistance * 2 + smoothingOffset * 2) * oneCell);
                int h = (int)((area.getHeight() + smoothingDistance * 2 + smoothingOffset * 2) * oneCell);

                AnimationCurve elevationCurve = (area.type == Area.Type.Corridor) ? corridorElevationCurve : roomElevationCurve;
                // Existing heights are read first so that already raised terrain can be kept.
                float[,] heights = terrainData.GetHeights((int)start.x, (int)start.z, w, h);
                for (int y = 0; y < h; y++)
                {

                    for (int x = 0; x < w; x++)
                    {

                        float height = Mathf.Abs(levelOffsetY / terrainData.size.y);

                        // Samples within the ramp band of an edge are scaled by the curve at their
                        // fraction of the band, so corners are scaled twice. With
                        // smoothingDistance 4 and oneCell 1, row 2 uses the curve at 0.5.
                        if (y < (smoothingDistance * oneCell))
                        {
                            height *= elevationCurve.Evaluate(y / (smoothingDistance * oneCell));
                        }

                        if (x < (smoothingDistance * oneCell))
                        {
                            height *= elevationCurve.Evaluate(x / (smoothingDistance * oneCell));
                        }

                        if (y > (h - (smoothingDistance * oneCell)))
                        {
                            height *= elevationCurve.Evaluate((h - y) / (smoothingDistance * oneCell));
                        }

                        if (x > (w - (smoothingDistance * oneCell)))
                        {
                            height *= elevationCurve.Evaluate(((w - x) / (smoothingDistance * oneCell)));
                        }

                        // Keeping the taller value means a later area never lowers ground that an
                        // earlier one raised.
                        if (height < heights[y, x])
                        {
                            height = heights[y, x];
                        }
                        heights[y, x] = height;
                    }
                }


                // Writes back at the same origin it was read from.
                terrain.terrainData.SetHeights((int)start.x, (int)start.z, heights);


            }
        }
    }
}
