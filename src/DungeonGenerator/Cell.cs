/*
 * Represents one grid cell placed in world space by x, y and z, with links to up to four
 * neighbours and to its owning area, plus a type, a level and connections. The neighbour queries
 * walk these links and reach diagonal cells only through the top and bottom neighbours' left and
 * right links. The && order makes sure each link is non-null before it is dereferenced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EpPathFinding.cs;

namespace DungeonGenerator
{
    public class Cell : IComparable<Cell>
    {
        public enum Direction { Left, Right, Bottom, Top};
        public enum ConnectionType { None, Stairs, Door, Wall, HalfWall};

        public int ID;
        public float x;
        public float y;
        public float z;
        public float width;
        public float height;
        public Area area;
        public Cell leftCell;
        public Cell rightCell;
        public Cell bottomCell;
        public Cell topCell;
        public DungeonGeneratorGraph.Theme theme;
        public Area.Type type;
        public int level;
        public List<Connection> connections = new List<Connection>();

        
        public Cell()
        {

        }

        public Vector3 getPosition()
        {
            return new Vector3(x, y, z);
        }

        public int CompareTo(Cell cell)
        {
            // Returns 1 when the other cell is a corridor and 0 otherwise, whatever this cell's
            // own type; it never returns a negative value.
            return cell.type == Area.Type.Corridor ? 1 : 0;
        }

        public bool touches (Cell b, Direction direction)
        {
            var touches = false;
            switch (direction)
            {
                case Direction.Right:
                    // Right holds when this cell lies one of its own widths past b on X at the
                    // same Z: width 2, b.x 4 and this.x 6 match. Exact float equality is used.
                    touches = (this.x == b.x + this.width && this.z == b.z);
                    break;
                case Direction.Left:
                    touches = (this.x + this.width == b.x && this.z == b.z);
                    break;
                case Direction.Top:
                    // Top and Bottom measure along Z using this cell's height and require the same
                    // X.
                    touches = (this.z == b.z + this.height && this.x == b.x);
                    break;
                case Direction.Bottom:
                    touches = (this.z + this.height == b.z && this.x == b.x);
                    break;
            }
            return touches;
        }

        public bool hasSpaceAround ()
        {
            return topCell != null && bottomCell != null && leftCell != null && rightCell != null;
        }

        public bool hasFullSpaceAround ()
        {
            // Diagonals are reached only through topCell and bottomCell, so leftCell's and
            // rightCell's own top and bottom links are never checked.
            return hasSpaceAround() && topCell.rightCell != null && topCell.leftCell != null && bottomCell.rightCell != null && bottomCell.leftCell != null;
        }

        public bool hasSameTypeAround ()
        {
            return hasSpaceAround() && topCell.type == this.type && bottomCell.type == this.type && leftCell.type == this.type && rightCell.type == this.type;
        }

        public bool hasSameTypeFullAround()
        {
            return hasSameTypeAround() && hasFullSpaceAround() && topCell.rightCell.type == this.type && topCell.leftCell.type == this.type && bottomCell.rightCell.type == this.type && bottomCell.leftCell.type == this.type;
        }

        public bool hasSameLevelAround ()
        {
            return hasSpaceAround() && topCell.level == this.level && bottomCell.level == this.level && leftCell.level == this.level && rightCell.level == this.level;
        }

        public bool hasSameLevelFullAround()
        {
            // hasFullSpaceAround runs first so that the diagonal level reads cannot hit a null
            // link.
            return hasFullSpaceAround() && hasSameLevelAround() && topCell.rightCell.level == this.level && topCell.leftCell.level == this.level && bottomCell.rightCell.level == this.level && bottomCell.leftCell.level == this.level;
        }

        public bool hasStairs ()
        {
            foreach (var connection in connections)
            {
                if (connection.type == ConnectionType.Stairs)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
