/*
 * Pushes spawned objects onto the cell's outer edge: on an open side matching the spawner's side,
 * the position moves half a grid cell outward in x or z.
 */
using UnityEngine;

namespace DungeonGenerator
{
    public class Fence : TransformRule {

        public override void getTransform(Generator generator, Cell cell, Spawner spawner, Transform node, out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale)
        {
            Vector3 position = node.position;

            // Each move needs both a missing neighbour and a matching side, so Side.None never
            // moves anything. For example, grid x 4 with an open Left side shifts x by -2.
            if (cell.leftCell == null && spawner.side == Spawner.Side.Left)
            {
                position.x -= generator.gridCellSize.x / 2f;
            }

            if (cell.rightCell == null && spawner.side == Spawner.Side.Right)
            {
                position.x += generator.gridCellSize.x / 2f;
            }

            if (cell.bottomCell == null && spawner.side == Spawner.Side.Bottom)
            {
                position.z -= generator.gridCellSize.z / 2f; 
            }

            if (cell.topCell == null && spawner.side == Spawner.Side.Top)
            {
                position.z += generator.gridCellSize.z / 2f;
            }

            outPosition = position;
            outRotation = node.rotation;
            outScale = node.localScale;
        }
    }
}
