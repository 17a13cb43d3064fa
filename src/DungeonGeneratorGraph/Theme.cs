/*
 * ScriptableObject holding a theme's emitter and node graph, plus the start and end endpoints of a
 * connection being drawn in the editor. Init fills the emitter list with one default emitter per
 * built-in label and lays them out in a single row.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DungeonGeneratorGraph
{
    public class Theme : ScriptableObject
    {
        public bool drawEmitterNodeConnection; 
        public bool drawNodeEmitterConnection; 

        public Emitter connectionEmitterStart;
        public Node connectionNodeEnd;


        public Node connectionNodeStart;
        public Emitter connectionEmitterEnd;

        public List<Emitter> emitters = new List<Emitter>();
        public List<Node> nodes = new List<Node>();
        

        string[] emittersLabels = new string[] 
        {
            "Floor",
            "Wall",
            "WallSeparator",
            "HalfWall",
            "Door",
            "Stairs",
            "Fence",
            "FenceSeparator",
            "BaseSupport",
            "Start",
            "End",
            "Center"
        };

        int nodeWidth = 100;
        int nodeHeight = 50;

        /// <summary>
        /// Init appends without clearing, so calling it twice adds a second set of twelve emitters
        /// with repeated IDs.
        /// </summary>
        public void Init(Rect screenBounds)
        {
            int i= 0;
            foreach (string label in emittersLabels)
            {
                Emitter _emitter = ScriptableObject.CreateInstance<Emitter>();
                _emitter.label = label;
                // Each ID equals the label's index in emittersLabels, from 0 to 11.
                _emitter.ID = i;
                // The offset is i * 110 + 40. With a screen width of 800, emitter 0 starts at x =
                // 440, emitter 1 at 550 and emitter 11 at 1650, all at y = 40.
                int offset = i * 10 + i * nodeWidth + 40;
                _emitter.rectPosition = new Rect(
                                               (screenBounds.width / 2) + offset,
                                               40,
                                               nodeWidth,
                                               nodeHeight);
                _emitter.defaultEmitter = true;
                emitters.Add(_emitter);
                i++;

            }
        }

        public enum ConnectionDirection
        {
            Top,
            Bottom,
            Left,
            Right
        }
    }
}
