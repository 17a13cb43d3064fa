/*
 * Serializable graph object placed at an editor rectangle that owns a list of nodes and can point
 * back to a parent node. Theme.Init sets defaultEmitter on each emitter it creates.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DungeonGeneratorGraph
{
    public class Emitter : ScriptableObject
    {
        [SerializeField]
        public int ID;
        [SerializeField]
        public Rect rectPosition;
        [SerializeField]
        public string label;
        [SerializeField]
        public List<Node> nodes = new List<Node>();
        [SerializeField]
        public Node parentNode;
        [SerializeField]
        public bool defaultEmitter;
    }
}
