/*
 * Models an axis-aligned rectangle whose Y axis maps to the Z axis of Unity vectors. It is stored
 * as normalized left, right, bottom and top edges that change only through expand and shift. Areas
 * sort largest first, with ties broken by how close the centre lies to the origin. Each area keeps
 * Connection entries to other areas, and ConnectTo fills in the cell of an entry that already
 * exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EpPathFinding.cs;

namespace DungeonGenerator
{
    public class Area : IComparable<Area>
    {
        public enum Type{ Room, Corridor, Area };

        public int ID;
        public int level;
        public Type type;
        /// <summary>
        /// An entry with a null cell counts for HasConnection but not for IsConnectedTo.
        /// </summary>
        public List<Connection> connections = new List<Connection>();
        public bool CenterEmitted;
        private float _left;
        private float _right;
        private float _top;
        private float _bottom;

        public Area(float x1, float y1, float width, float height)
        {
            this._left = x1;
            this._right = x1;
            this.level = 0;
            // A negative size extends from the anchor the other way: x1 = 5 with width = -3 gives
            // left 2 and right 5, so right never ends below left.
            if (width < 0)
            {
                this._left += width;
            }
            else
            {
                this._right += width;
            }
            this._bottom = y1;
            this._top = y1;
            if (height < 0)
            {
                this._bottom += height;
            }
            else
            {
                this._top += height;
            }
        }

        public int CompareTo(Area area)
		{
			// Larger areas sort first: this area 12 against another of 20 gives 8, which places
			// the other ahead. The int cast truncates, so 20.5 against 20 counts as equal and
			// falls to the tie-break.
			int sortVal = (int) (area.getArea() - this.getArea());
			if (sortVal == 0) 
			{
				// Tie-break on the squared distance of the centre from the origin, nearer first;
				// Math.Sign keeps the result at -1, 0 or 1.
				return Math.Sign( (float)(this.getCenterX() * this.getCenterX() + this.getCenterY() * this.getCenterY()) - (float)  (area.getCenterX() * area.getCenterX() + area.getCenterY() * area.getCenterY()) ) ;
			}
			
			return sortVal;
		}

        public bool IsConnectedTo(Area areaB)
        {
            foreach (Connection connection in connections)
            {
                if (connection.area == areaB && connection.cell != null)
                {
                    return true;
                }
            }

            return false;
        }
        public bool HasConnection(Area areaB)
        {
            foreach (Connection connection in connections)
            {
                if (connection.area == areaB)
                {
                    return true;
                }
            }

            return false;
        }

        public void ConnectTo(Area areaB, Cell cell)
        {
            // Only updates entries already in the list, and updates every matching entry; with no
            // entry for areaB the call does nothing.
            foreach (Connection connection in connections)
            {
                if (connection.area == areaB)
                {
                    connection.cell = cell;
                }
            }
        }

        public bool touches(Area b)
        {
            Area a = this;
            // Strict overlap test: rectangles sharing only an edge, such as a.right 10 and b.left
            // 10, do not touch.
            return !(b.getLeft() >= a.getRight() || b.getRight() <= a.getLeft() || b.getTop() <= a.getBottom() || b.getBottom() >= a.getTop());
        }

        public bool touches(Area b, float padding)
        {
            Area a = this;
            // A gap smaller than padding counts as touching: a.right 10, b.left 12 and padding 3
            // give 9 >= 10 false on that side.
            return !(b.getLeft() - padding >= a.getRight() || b.getRight() <= a.getLeft() - padding || b.getTop() <= a.getBottom() - padding || b.getBottom() - padding >= a.getTop());
        }

        public void expand(float by)
        {
            this._left -= by;
            this._right += by;
            this._top += by;
            this._bottom -= by;
        }

        public float getArea()
        {
            return this.getWidth() * this.getHeight();
        }

        public Vector3 getPosition()
        {
            // Returns the left-bottom corner, with the bottom edge as Z and height 0.
            return new Vector3(this._left, 0, this._bottom);
        }

        public float getWidth()
        {
            return this._right - this._left;
        }

        public float getHeight()
        {
            return this._top - this._bottom;
        }

        public float getLeft()
        {
            return this._left;
        }

        public float getRight()
        {
            return this._right;
        }

        public float getTop()
        {
            return this._top;
        }

        public float getBottom()
        {
            return this._bottom;
        }

        public double getCenterX()
        {
            return (this._left + this._right) / 2d;
        }

        public double getCenterY()
        {
            return (this._top + this._bottom) / 2d;
        }

        public Vector3 getCenterPosition()
        {
            return new Vector3((float)this.getCenterX(), 0, (float)this.getCenterY());
        }

        public void shift(float x, float y)
        {
            this._right += x;
            this._left += x;
            this._bottom += y;
            this._top += y;
        }

        public double getRatio()
        {
            return getRatio(this.getWidth(), this.getHeight());
        }

        public static double getRatio(float width, float height)
        {
            // Divides the longer side by the shorter, so positive sizes give at least 1; one zero
            // side yields infinity under double division.
            if (width > height)
            {
                return (double)width / height;
            }
            else
            {
                return (double)height / width;
            }
        }

        public static void expandAll(List<Area> areas, float by)
        {
            foreach (Area area in areas)
            {
                area.expand(by);
            }
        }

        public String toString()
        {
            return string.Format("[L:{0},  R:{1}, T:{2}, B:{3}]", new object[] { this._left, this._right, this._top, this._bottom });
        }
    }
}
