// Stand-in for the Unity engine's Rect: an axis-aligned rectangle from its corner and size.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Strict: rectangles that only share an edge do not overlap.
        /// </summary>
        public bool Overlaps(Rect other)
        {
            return other.x + other.width > x && other.x < x + width && other.y + other.height > y && other.y < y + height;
        }
    }
}
