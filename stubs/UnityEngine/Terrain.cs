// Stand-in for the Unity engine's terrain: Terrain, TerrainData, AnimationCurve and Keyframe. A
// TerrainData holds a square heightmap of heights from 0 to 1, indexed [y, x], and the splatmap
// weights, indexed [y, x, layer]. Nothing is drawn.
using System;

namespace UnityEngine
{
    public class Terrain : Component
    {
        public TerrainData terrainData;
    }

    public class TerrainData : Object
    {
        private float[,] heights;
        private float[,,] alphamaps;

        /// <summary>
        /// size is the terrain's extent in world units: x and z across, y for height 1.
        /// </summary>
        public TerrainData(int heightmapResolution, int alphamapResolution, int alphamapLayers, Vector3 size)
        {
            heights = new float[heightmapResolution, heightmapResolution];
            alphamaps = new float[alphamapResolution, alphamapResolution, alphamapLayers];
            this.size = size;
        }

        public Vector3 size { get; }

        public int heightmapWidth
        {
            get { return heights.GetLength(1); }
        }

        public int heightmapHeight
        {
            get { return heights.GetLength(0); }
        }

        public int alphamapWidth
        {
            get { return alphamaps.GetLength(1); }
        }

        public int alphamapHeight
        {
            get { return alphamaps.GetLength(0); }
        }

        public int alphamapLayers
        {
            get { return alphamaps.GetLength(2); }
        }

        /// <summary>
        /// A copy of the block of heights whose corner is at (xBase, yBase).
        /// </summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] block = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    block[y, x] = heights[yBase + y, xBase + x];
                }
            }

            return block;
        }

        public void SetHeights(int xBase, int yBase, float[,] block)
        {
            for (int y = 0; y < block.GetLength(0); y++)
            {
                for (int x = 0; x < block.GetLength(1); x++)
                {
                    heights[yBase + y, xBase + x] = block[y, x];
                }
            }
        }

        /// <summary>
        /// The height in world units at the heightmap sample (x, y), taken from the nearest edge
        /// when outside.
        /// </summary>
        public float GetHeight(int x, int y)
        {
            return heights[Clamp(y, heightmapHeight), Clamp(x, heightmapWidth)] * size.y;
        }

        /// <summary>
        /// The slope in degrees at the normalised point (x, y), from the heights on either side of
        /// its nearest sample. Flat ground gives exactly 0.
        /// </summary>
        public float GetSteepness(float x, float y)
        {
            int sampleX = Clamp((int)Math.Round(x * (heightmapWidth - 1)), heightmapWidth);
            int sampleY = Clamp((int)Math.Round(y * (heightmapHeight - 1)), heightmapHeight);
            int left = Clamp(sampleX - 1, heightmapWidth);
            int right = Clamp(sampleX + 1, heightmapWidth);
            int below = Clamp(sampleY - 1, heightmapHeight);
            int above = Clamp(sampleY + 1, heightmapHeight);
            double slopeX = (heights[sampleY, right] - heights[sampleY, left]) * size.y / ((right - left) * size.x / (heightmapWidth - 1));
            double slopeZ = (heights[above, sampleX] - heights[below, sampleX]) * size.y / ((above - below) * size.z / (heightmapHeight - 1));
            return (float)(Math.Atan(Math.Sqrt(slopeX * slopeX + slopeZ * slopeZ)) * 180 / Math.PI);
        }

        /// <summary>
        /// Stores the weights of map, indexed [y, x, layer], with its corner at (x, y).
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            for (int row = 0; row < map.GetLength(0); row++)
            {
                for (int column = 0; column < map.GetLength(1); column++)
                {
                    for (int layer = 0; layer < map.GetLength(2); layer++)
                    {
                        alphamaps[y + row, x + column, layer] = map[row, column, layer];
                    }
                }
            }
        }

        /// <summary>
        /// A copy of the weights in the block whose corner is at (x, y), indexed [y, x, layer].
        /// </summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] map = new float[height, width, alphamapLayers];
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    for (int layer = 0; layer < alphamapLayers; layer++)
                    {
                        map[row, column, layer] = alphamaps[y + row, x + column, layer];
                    }
                }
            }

            return map;
        }

        private static int Clamp(int index, int count)
        {
            return Math.Max(0, Math.Min(count - 1, index));
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// A curve through its keys, given in order of time.
    /// </summary>
    public class AnimationCurve
    {
        private Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Linear between the keys on either side of time, holding the first and last values
        /// beyond them.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }

            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            }

            return keys[keys.Length - 1].value;
        }
    }
}
