/*
 * Drives Spawner.EmitNodes directly on hand-built cells and nodes, then counts the pieces placed
 * under the generator's root. The tests cover cell-type flags, the space-around check,
 * probability, node consumption and rule components, plus the fence rule's offsets. Two small rule
 * components give fixed answers: one accepts or rejects by a field, and the other lifts and scales
 * the piece. Scene.NewSpawner reseeds the generator's random source with 1 for each spawner, so
 * probability draws repeat from run to run.
 */
using System.Collections.Generic;
using UnityEngine;
using DungeonGeneratorGraph;
using Xunit;

namespace DungeonGenerator.Tests
{
    /// <summary>
    /// Answers with its accept field, which Instantiate copies with the rule.
    /// </summary>
    public class FixedSelectionRule : SelectionRule
    {
        /// <summary>
        /// Defaults to false, so a new rule rejects every node until the field is set.
        /// </summary>
        public bool accept;

        public override bool canSelect(Generator generator, Cell cell, Spawner spawner, Node node)
        {
            return accept;
        }
    }

    /// <summary>
    /// Lifts the piece by 5 and doubles its scale.
    /// </summary>
    public class LiftTransformRule : TransformRule
    {
        public override void getTransform(Generator generator, Cell cell, Spawner spawner, Transform node, out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale)
        {
            // Adds 5 to the height, so a node at y 1 ends at y 6.
            outPosition = node.position + new Vector3(0, 5, 0);
            outRotation = node.rotation;
            // Scale is fixed at 2 on every axis, whatever the node's own scale.
            outScale = new Vector3(2, 2, 2);
        }
    }

    public class SpawnerTests
    {
        private readonly Generator generator = Example.Program.CreateScene(1, Generator.EnvironmentType.ThreeDimensional);

        /// <summary>
        /// Pieces build up under one root across calls, so each call within a test uses new
        /// template names to keep the counts separate.
        /// </summary>
        private int Emitted(Cell cell, params Node[] nodes)
        {
            Scene.NewSpawner(generator, cell, nodes).EmitNodes();
            int count = 0;
            foreach (Node node in nodes)
            {
                count += Scene.Pieces(generator, node.template.name).Count;
            }

            return count;
        }

        [Theory]
        [InlineData(Area.Type.Room)]
        [InlineData(Area.Type.Area)]
        [InlineData(Area.Type.Corridor)]
        public void EmitNodes_SkipsACellTypeThatTheNodeLeavesOut(Area.Type type)
        {
            Node node = Scene.NewNode("Prop");
            // Each case turns off only the flag for the cell's own type, so the two flags left on
            // cannot be what blocks it.
            node.inRoom = type != Area.Type.Room;
            node.inArea = type != Area.Type.Area;
            node.inCorridor = type != Area.Type.Corridor;

            Assert.Equal(0, Emitted(new Cell { type = type }, node));
        }

        [Fact]
        public void EmitNodes_WithHasSpaceAround_OnlyOnACellSurroundedByItsOwnType()
        {
            Node node = Scene.NewNode("Prop");
            node.hasSpaceAround = true;
            Cell[,] grid = Scene.Grid(Area.Type.Room);

            // grid[0, 1] lies on the left edge with no left neighbour, while grid[1, 1] has all
            // four neighbours of its own type.
            Assert.Equal(0, Emitted(grid[0, 1], node));
            Assert.Equal(1, Emitted(grid[1, 1], node));
        }

        [Fact]
        public void EmitNodes_WithProbabilityZero_PlacesNothing()
        {
            Node node = Scene.NewNode("Prop");
            node.probability = 0;

            Assert.Equal(0, Emitted(new Cell { type = Area.Type.Room }, node));
        }

        [Fact]
        public void EmitNodes_AnEmittedConsumingNodeStopsTheLaterNodes()
        {
            Node first = Scene.NewNode("First");
            Node second = Scene.NewNode("Second");
            // Both nodes consume by default, so once First is placed, Second never runs.
            Assert.Equal(1, Emitted(new Cell { type = Area.Type.Room }, first, second));

            Node notConsuming = Scene.NewNode("NotConsuming");
            notConsuming.consume = false;
            Node third = Scene.NewNode("Third");
            // A node that does not consume lets the next one run, which gives two pieces.
            Assert.Equal(2, Emitted(new Cell { type = Area.Type.Room }, notConsuming, third));

            Node neverEmitted = Scene.NewNode("NeverEmitted");
            neverEmitted.probability = 0;
            Node fourth = Scene.NewNode("Fourth");
            // A consuming node that is not placed does not stop the list, so Fourth still appears.
            Assert.Equal(1, Emitted(new Cell { type = Area.Type.Room }, neverEmitted, fourth));
        }

        [Fact]
        public void EmitNodes_ASelectionRuleDecidesInsteadOfTheLocation()
        {
            FixedSelectionRule rule = new GameObject("Rule").AddComponent<FixedSelectionRule>();
            Node rejected = Scene.NewNode("Rejected");
            rejected.selectionRule = rule;
            // The rule's false answer blocks a node that the room cell would otherwise allow.
            Assert.Equal(0, Emitted(new Cell { type = Area.Type.Room }, rejected));

            rule.accept = true;
            Node accepted = Scene.NewNode("Accepted");
            // inRoom is false, yet the rule's true answer still places the piece in a room cell,
            // so the rule decides instead of the type flags.
            accepted.inRoom = false;
            accepted.selectionRule = rule;
            Assert.Equal(1, Emitted(new Cell { type = Area.Type.Room }, accepted));
        }

        [Fact]
        public void EmitNodes_ATransformRuleReplacesThePose()
        {
            Node node = Scene.NewNode("Prop");
            node.position = new Vector3(0, 1, 0);
            node.transformRule = new GameObject("Rule").AddComponent<LiftTransformRule>();

            Emitted(new Cell { type = Area.Type.Room }, node);

            Transform prop = Scene.Pieces(generator, "Prop")[0].transform;
            // The node's y of 1 plus the rule's 5 gives 6.
            Assert.Equal(6, prop.position.y, 3);
            Assert.Equal(2, prop.localScale.x);
        }

        [Fact]
        public void Fence_LeavesThePieceWhereTheCellHasANeighbourOnTheSpawnersSide()
        {
            Fence fence = new GameObject("Fence").AddComponent<Fence>();
            Spawner spawner = Scene.NewSpawner(generator, Scene.Grid(Area.Type.Area)[1, 1]);
            Transform piece = new GameObject("Piece").transform;
            piece.position = new Vector3(4, 0, 4);

            // The middle cell has a neighbour on every side, so no side moves the piece from (4,
            // 0, 4).
            foreach (Spawner.Side side in new[] { Spawner.Side.Left, Spawner.Side.Right, Spawner.Side.Bottom, Spawner.Side.Top })
            {
                spawner.side = side;
                Vector3 position;
                Quaternion rotation;
                Vector3 scale;
                fence.getTransform(generator, spawner.cell, spawner, piece, out position, out rotation, out scale);
                Assert.Equal(new[] { 4f, 0f, 4f }, new[] { position.x, position.y, position.z });
            }

            // A bare cell with side None also leaves x and z unchanged. Only those two axes are
            // checked here.
            spawner.cell = new Cell();
            spawner.side = Spawner.Side.None;
            Vector3 alone;
            Quaternion aloneRotation;
            Vector3 aloneScale;
            fence.getTransform(generator, spawner.cell, spawner, piece, out alone, out aloneRotation, out aloneScale);
            Assert.Equal(4, alone.x);
            Assert.Equal(4, alone.z);
        }
    }
}
