/*
 * Places prop copies for one cell. EmitNodes walks the node list in order and decides for each
 * node whether it emits, either through a selection rule or through the location, space-around and
 * probability checks. An emitting node makes count copies of its template, each offset, randomized
 * and optionally adjusted by a transform rule. It can then start a child spawner, which runs its
 * own list at once. root, cell, side and generator must be set before EmitNodes runs, and every
 * random draw comes from generator.random, so the call order shapes the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DungeonGeneratorGraph; 

namespace DungeonGenerator
{
    public class Spawner : MonoBehaviour
    {
        /// <summary>
        /// Transform rules read this side; Fence moves objects only for Left, Right, Bottom or Top.
        /// </summary>
        [HideInInspector]
        public enum Side { None, Left, Right, Bottom, Top }

        //_________________________________________________________
        // SCRIPTABLE OBJECT REFERENCE

        public List<Node> nodes;

        //_________________________________________________________
        // HIDDEN VALUES

        [HideInInspector]
        public Transform root; // the default node parent for all objects spawned by this node

        /// <summary>
        /// EmitNodes reads this field, cell, side and root without setting them; child spawners
        /// copy them from their parent.
        /// </summary>
        [HideInInspector]
        public Generator generator; //a link to the generator

        [HideInInspector]
        public Cell cell;  //the cell the node is associated with

        [HideInInspector]
        public Side side; //the side of the cell the node should be associated with


        private void OnDrawGizmos()
        {

        }

        bool CanEmit(Node node)
        {
            // NextDouble lies in [0, 1), so a probability of 0 never emits and 1 always does. A
            // probability of 0.25 emits when the draw is below 0.25. Each call uses one draw.
            return generator.random.NextDouble() < node.probability;
        }

        bool CanBePlacedInLocation(Node node)
        {
            if (cell.type == Area.Type.Room)
                return node.inRoom;

            if (cell.type == Area.Type.Area)
                return node.inArea;

            if (cell.type == Area.Type.Corridor)
                return node.inCorridor;

            // A cell type outside these three never accepts a node.
            return false;
        }

        //_________________________________________________________
        // PUBLIC METHODS
        public void EmitNodes()
        {
            // Nodes run in list order. A consuming node that emits ends the loop, so the nodes
            // after it are skipped.
            foreach (Node node in nodes)
            {
                bool canEmitNode = false;

                // A selection rule replaces the location, space-around and probability checks
                // entirely. Each check instantiates a new copy of the rule under root and destroys
                // it once it has answered.
                if (node.selectionRule != null)
                {
                    SelectionRule item = Instantiate(node.selectionRule, root.transform).GetComponent<SelectionRule>();
                    canEmitNode = item.canSelect(generator, cell, this, node);
                    DestroyImmediate(item.gameObject);
                }

                else if (CanBePlacedInLocation(node))
                {
                    if (node.hasSpaceAround)
                    {
                        // The probability draw happens only when this check passes, so failing
                        // cells use up no random value.
                        if (cell.hasSameTypeFullAround())
                        {
                            canEmitNode = CanEmit(node);
                        }
                    }
                    else
                    {
                        canEmitNode = CanEmit(node);
                    }
                }

                if (canEmitNode)
                {
                    //INSTANTIATE
                    GameObject lastPlacedGO = null;

                    // Every copy starts at this spawner's pose, so the offsets below follow its
                    // axes.
                    for (int i = 0; i < node.count; i++)
                    {
                        // With no template the loop places nothing and lastPlacedGO stays null, so
                        // a child spawner falls back to this spawner's pose.
                        if (node.template != null)
                        {
                            GameObject propGo = Instantiate(node.template, transform.position, transform.rotation);
                            lastPlacedGO = propGo;
                            // The cell ID suffix ties each placed object to its cell in the
                            // hierarchy.
                            propGo.name = propGo.name + " - cell " + cell.ID;
                            propGo.isStatic = node.isStatic;
                            // GetComponentsInChildren includes propGo's own Transform, so the root
                            // and every descendant get the same static flag.
                            foreach (Transform child in propGo.GetComponentsInChildren<Transform>())
                            {
                                child.gameObject.isStatic = node.isStatic;
                            }

                            // SetParent keeps the world pose here, so the copy stays at the
                            // spawner's position under root.
                            propGo.transform.SetParent(root);


                            // TRANSFORM VALUES, POSITION, ROTATION, SCALE

                            Vector3 position = propGo.transform.position;
                            Quaternion rotation = propGo.transform.rotation;
                            Vector3 scale = propGo.transform.localScale;

                            // POSITION

                            // position defined in the node
                            if (!Mathf.Approximately(node.position.x, 0)) position += propGo.transform.right * node.position.x;
                            if (!Mathf.Approximately(node.position.y, 0)) position += propGo.transform.up * node.position.y;
                            if (!Mathf.Approximately(node.position.z, 0)) position += propGo.transform.forward * node.position.z;

                            // position randomization
                            float randPosX = generator.gridCellSize.x * (generator.random.Next(node.randomPositionX * -1, node.randomPositionX) / 100f);
                            if (!Mathf.Approximately(randPosX, 0)) position += propGo.transform.right * randPosX;
                            float randPosY = generator.gridCellSize.y * (generator.random.Next(node.randomPositionY * -1, node.randomPositionY) / 100f);
                            if (!Mathf.Approximately(randPosY, 0)) position += propGo.transform.up * randPosY;
                            float randPosZ = generator.gridCellSize.z * (generator.random.Next(node.randomPositionZ * -1, node.randomPositionZ) / 100f);
                            if (!Mathf.Approximately(randPosZ, 0)) position += propGo.transform.forward * randPosZ;

                            // ROTATION
                            Vector3 rotEuler = rotation.eulerAngles;

                            // node.rotation adds Euler degrees to the spawner's rotation.
                            rotEuler += node.rotation;

                            // Whole random degrees in [-r, r-1] go on each axis, each taking its
                            // own draw in the order x, y, z.
                            rotEuler.x += (generator.random.Next(node.randomRotationX * -1, node.randomRotationX));
                            rotEuler.y += (generator.random.Next(node.randomRotationY * -1, node.randomRotationY));
                            rotEuler.z += (generator.random.Next(node.randomRotationZ * -1, node.randomRotationZ));

                            rotation.eulerAngles = rotEuler;

                            // SCALE
                            scale += node.scale;

                            // SET TRANSFORM VALUES
                            propGo.transform.position = position;
                            propGo.transform.rotation = rotation;
                            propGo.transform.localScale = scale;

                            // The rule sees the copy after all node offsets, and its outputs
                            // replace the position, rotation and scale. A fresh rule object is
                            // made and destroyed for every copy.
                            if (node.transformRule != null)
                            {
                                TransformRule item = Instantiate(node.transformRule, root.transform).GetComponent<TransformRule>();

                                Vector3 outPosition;
                                Quaternion outRotation;
                                Vector3 outScale;

                                item.getTransform(generator, cell, this, propGo.transform, out outPosition, out outRotation, out outScale);

                                propGo.transform.position = outPosition;
                                propGo.transform.rotation = outRotation;
                                propGo.transform.localScale = outScale;
                                DestroyImmediate(item.gameObject);
                            }

                        }
                    }

                    //CREATE CHILD NODE
                    if (node.childEmitter != null)
                    {
                        //cell to outside world
                        Vector3 spawnerPositionInScene = transform.position;
                        Quaternion spawnerRotationInScene = transform.rotation;
                        Transform rootOfChilds = root;

                        //emitter was placed instance in scene
                        if (lastPlacedGO != null)
                        {
                            // Only the last copy hosts the child spawner; earlier copies get none.
                            spawnerPositionInScene = lastPlacedGO.transform.position;
                            spawnerRotationInScene = lastPlacedGO.transform.rotation;
                            rootOfChilds = lastPlacedGO.transform;
                        }

                        // The child inherits this spawner's cell, side and generator and emits
                        // right away. Its random draws therefore come before those of this
                        // spawner's next node, and nesting goes as deep as the chain of
                        // childEmitter links.
                        GameObject newNodeGO = Instantiate(generator.spawnerObject, spawnerPositionInScene, spawnerRotationInScene);
                        newNodeGO.transform.SetParent(rootOfChilds);

                        Spawner spawner = newNodeGO.GetComponent<Spawner>();
                        spawner.root = rootOfChilds;
                        spawner.cell = cell;
                        spawner.side = side;
                        spawner.generator = generator;
                        spawner.nodes = node.childEmitter.nodes;
                        spawner.EmitNodes();
                    }

                    // Consume applies only when the node actually emitted.
                    if (node.consume)
                    {
                        break;
                    }
                }
            }
        }
    }
}
