using UnityEngine;

using DungeonGeneratorGraph;


namespace DungeonGenerator
{
    /// <summary>
    /// Rule for selecting a spot to instantiate an object.
    /// </summary>
    public class SelectionRule : MonoBehaviour
    {
        public SelectionRule()
        {

        }

        /// <summary>
        /// Callback for selection. This function check if a node can be painted
        /// in the specified cell, according to the node definitions.
        /// </summary>
        public virtual bool canSelect(Generator generator, Cell cell, Spawner spawner, DungeonGeneratorGraph.Node node)
        {
            // The base rule accepts every cell, so only a subclass override can reject a spot for
            // a node.
            return true;
        }
    }
}
