using UnityEngine;
using System;



using DungeonGeneratorGraph;

namespace DungeonGenerator
{
    /// <summary>
    /// Paints an area.
    /// This class allows the collection of cells according to the type specified and generates spawn points for them.
    /// </summary>
    public class Paint : MonoBehaviour
    {
        public float logicalCursorHeight;
        /// <summary>
        /// Defaults to 0.1, and nothing here bounds it.
        /// </summary>
        public float overlayOpacity = 0.1f;
        public Area.Type type;
    }
}
