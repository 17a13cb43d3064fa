using System;
using UnityEngine;
using DungeonGenerator;
using DungeonGeneratorGraph;

namespace Example
{
    /// <summary>
    /// Plays the part of the Unity scene and of the theme editor: it builds the scene that would
    /// hold the generator, runs it and prints what the generator made.
    /// Usage: dotnet run --project example -- [seed] [2d]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            int seed = args.Length > 0 ? int.Parse(args[0]) : 1;
            bool twoDimensional = args.Length > 1 && args[1] == "2d";
            Generator generator = CreateScene(seed, twoDimensional ? Generator.EnvironmentType.TwoDimensional : Generator.EnvironmentType.ThreeDimensional);

            generator.StartCoroutine(generator.GenerateAsync(true));

            Console.WriteLine("Rooms: {0}, corridors: {1}, areas: {2}, cells: {3}", generator.rooms.Count, generator.corridors.Count, generator.areas.Count, generator.cells.Count);
            Console.WriteLine("Start room: {0} on level {1}", generator.startRoom.getCenterPosition(), generator.startRoom.level);
            Console.WriteLine("End room: {0} on level {1}", generator.endRoom.getCenterPosition(), generator.endRoom.level);
            foreach (Emitter emitter in generator.themeAsset.emitters)
            {
                string template = emitter.nodes[0].template.name;
                int count = 0;
                for (int i = 0; i < generator.root.childCount; i++)
                {
                    if (generator.root.GetChild(i).gameObject.name.StartsWith(template + "(Clone)"))
                    {
                        count++;
                    }
                }

                Console.WriteLine("{0} pieces: {1}", template, count);
            }

            Console.WriteLine("Root rotation: {0}", generator.root.rotation.eulerAngles);
            TerrainData terrainData = generator.GetComponent<TerrainModifier>().terrain.terrainData;
            int raised = 0;
            foreach (float height in terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight))
            {
                if (height > 0)
                {
                    raised++;
                }
            }

            Console.WriteLine("Terrain heights raised: {0} of {1}", raised, terrainData.heightmapWidth * terrainData.heightmapHeight);
        }

        /// <summary>
        /// The scene as Unity would hold it: a generator with its terrain modifier and terrain, a
        /// root for the pieces, a spawner object, and a theme with one node for each emitter.
        /// </summary>
        public static Generator CreateScene(int seed, Generator.EnvironmentType environment)
        {
            GameObject dungeon = new GameObject("Dungeon");
            Generator generator = dungeon.AddComponent<Generator>();
            generator.seed = seed;
            generator.environment = environment;
            generator.gridCellSize = new Vector3(4, 3, 4);
            generator.roomsCount = 8;
            generator.cellsCount = 40;
            generator.minSideLength = 2;
            generator.maxSideLength = 6;
            generator.mapSize = 30;
            generator.heightVariationProbability = 0.3f;
            generator.root = new GameObject("Root").transform;
            generator.spawnerObject = new GameObject("Spawner");
            generator.spawnerObject.AddComponent<Spawner>();

            ThemeCache themeCache = new ThemeCache("Assets/Theme.asset");
            themeCache.AssureTheme();
            themeCache.theme.Init(new Rect(0, 0, 800, 600));
            foreach (Emitter emitter in themeCache.theme.emitters)
            {
                Node node = ScriptableObject.CreateInstance<Node>();
                node.ID = themeCache.theme.nodes.Count;
                node.label = emitter.label;
                node.template = new GameObject(emitter.label);
                node.parentEmitter = emitter;
                if (emitter.label == "Fence")
                {
                    node.transformRule = new GameObject("FenceRule").AddComponent<Fence>();
                }

                emitter.nodes.Add(node);
                themeCache.theme.nodes.Add(node);
            }

            generator.themeAsset = themeCache.theme;

            // The terrain spans 256 units around the origin, where the rooms are centred, and
            // sinks to four cell heights below the floor so that every level is raised.
            TerrainModifier terrainModifier = dungeon.AddComponent<TerrainModifier>();
            terrainModifier.terrain = new GameObject("Terrain").AddComponent<Terrain>();
            terrainModifier.terrain.terrainData = new TerrainData(257, 128, 3, new Vector3(256, 30, 256));
            terrainModifier.terrain.transform.position = new Vector3(-128, 0, -128);
            terrainModifier.groundLevelHeight = generator.getLowestPoint();
            terrainModifier.roomElevationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            terrainModifier.corridorElevationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            terrainModifier.smoothingDistance = 4;
            terrainModifier.blurDistance = 2;
            terrainModifier.blurThreshold = 0.3f;
            return generator;
        }
    }
}
