using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DungeonGenerator;
using DungeonGeneratorGraph;

namespace DungeonGenerator.Tests
{
    /// <summary>
    /// Builds the example's scene and reads what a run left under its root.
    /// </summary>
    public static class Scene
    {
        public static Generator Generated(int seed, Generator.EnvironmentType environment = Generator.EnvironmentType.ThreeDimensional)
        {
            Generator generator = Example.Program.CreateScene(seed, environment);
            generator.Generate();
            return generator;
        }

        /// <summary>
        /// The copies of the template named label that lie under root.
        /// </summary>
        public static List<GameObject> Pieces(Generator generator, string label)
        {
            List<GameObject> pieces = new List<GameObject>();
            for (int i = 0; i < generator.root.childCount; i++)
            {
                GameObject piece = generator.root.GetChild(i).gameObject;
                if (piece.name.StartsWith(label + "(Clone) - cell "))
                {
                    pieces.Add(piece);
                }
            }

            return pieces;
        }

        public static Cell CellOf(Generator generator, GameObject piece)
        {
            int id = int.Parse(piece.name.Substring(piece.name.LastIndexOf(' ') + 1));
            return generator.cells.Find(cell => cell.ID == id);
        }

        /// <summary>
        /// Three by three cells of one type on one level, each linked to its neighbours.
        /// </summary>
        public static Cell[,] Grid(Area.Type type)
        {
            Cell[,] grid = new Cell[3, 3];
            for (int x = 0; x < 3; x++)
            {
                for (int z = 0; z < 3; z++)
                {
                    grid[x, z] = new Cell { ID = x * 3 + z, x = x * 4, z = z * 4, width = 4, height = 4, type = type };
                }
            }

            for (int x = 0; x < 3; x++)
            {
                for (int z = 0; z < 3; z++)
                {
                    grid[x, z].leftCell = x > 0 ? grid[x - 1, z] : null;
                    grid[x, z].rightCell = x < 2 ? grid[x + 1, z] : null;
                    grid[x, z].bottomCell = z > 0 ? grid[x, z - 1] : null;
                    grid[x, z].topCell = z < 2 ? grid[x, z + 1] : null;
                }
            }

            return grid;
        }

        public static Node NewNode(string templateName)
        {
            Node node = ScriptableObject.CreateInstance<Node>();
            node.template = new GameObject(templateName);
            return node;
        }

        /// <summary>
        /// A spawner on the generator's root for one cell, as generateEmitter sets it up.
        /// </summary>
        public static Spawner NewSpawner(Generator generator, Cell cell, params Node[] nodes)
        {
            generator.random = new System.Random(1);
            Spawner spawner = new GameObject("Spawner").AddComponent<Spawner>();
            spawner.root = generator.root;
            spawner.generator = generator;
            spawner.cell = cell;
            spawner.nodes = new List<Node>(nodes);
            return spawner;
        }

        /// <summary>
        /// What Debug.Log wrote while action ran.
        /// </summary>
        public static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return log.ToString();
        }
    }
}
