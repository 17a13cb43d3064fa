/*
 * Serializable graph node describing one object to place: a template with its base transform,
 * random offsets, rotations and scale, placement flags, optional selection and transform rules,
 * and links to a parent and child emitter.
 */
using UnityEngine;

namespace DungeonGeneratorGraph
{
    public class Node : ScriptableObject
    {
        [SerializeField]
        public int ID;
        [SerializeField]
        public Rect rectPosition;
        public Texture2D texture;
        public GameObject template;
        public string label;

        public bool hasSpaceAround;
        /// <summary>
        /// These Range attributes limit values only in the Unity inspector, so code can still
        /// assign numbers outside them.
        /// </summary>
        [Range(0, 360)]
        public int randomRotationX;
        [Range(0, 360)]
        public int randomRotationY;
        [Range(0, 360)]
        public int randomRotationZ;
        [Range(0, 100)]
        public int randomPositionX ;
        [Range(0, 100)]
        public int randomPositionY ;
        [Range(0, 100)]
        public int randomPositionZ ;
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;

        /// <summary>
        /// These links sit beside Emitter.nodes and Emitter.parentNode, and nothing shown keeps the
        /// two sides in step.
        /// </summary>
        public Emitter parentEmitter;
        public Emitter childEmitter;
        
        public DungeonGenerator.SelectionRule selectionRule;
        public DungeonGenerator.TransformRule transformRule;
        /// <summary>
        /// With probability 1 and count 1 as defaults, a new node starts out fully likely and
        /// single.
        /// </summary>
        [Range(0f, 1)]             
        public float probability = 1;
        [Range(0, 100)]             
        public int count = 1;
        public bool isStatic = true;
        public bool consume = true;
        public bool inRoom = true;
        public bool inArea = true;
        public bool inCorridor = true;
        [Range(1, 100)]
        public int randomScale = 1; 
    }
}
