/*
 * One rectangular layout area, with its edges, level and type. Sorting compares level alone, so
 * List.Sort puts lower levels first and leaves the order within a level unspecified. getPosition
 * places the level in y and the bottom edge in z.
 */
using System;
using UnityEngine;

namespace DungeonGenerator
{
    public class TerrainArea : IComparable<TerrainArea>
    {
        public float _left;
        public float _right;
        public float _top;
        public float _bottom;

        public int ID;
        public int level;
        public Area.Type type;



        public int CompareTo(TerrainArea area)
        {
            if (this.level > area.level) return 1;
            if (this.level < area.level) return -1;
            return 0;
        }
        public float getArea() { return getWidth() * getHeight(); }
        public Vector3 getPosition()
        {
            return new Vector3(_left, level, _bottom);
        }
        public float getWidth() { return _right - _left; }
        public float getHeight() { return _top - _bottom; }

        public double getCenterX() { return (_left + _right) / 2d; }
        public double getCenterY() { return (_top + _bottom) / 2d; }

    }

}
