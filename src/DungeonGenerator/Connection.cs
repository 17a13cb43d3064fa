/*
 * Holds one link's target area, side, cell and connection type.
 */
using UnityEngine;
using EpPathFinding.cs;

namespace DungeonGenerator
{
    public class Connection
    {
        public Area area;
        public Cell.Direction direction;
        public Cell cell;
        public Cell.ConnectionType type;
    }
}
