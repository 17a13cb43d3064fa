/*
 * Base transform rule: it returns the node's world position, world rotation and local scale
 * unchanged. Subclasses such as Fence override it to adjust them.
 */
using UnityEngine;

namespace DungeonGenerator
{
	public class TransformRule : MonoBehaviour {

		//_________________________________________________________
		// INIT

		public TransformRule()
		{

		}
		
        public virtual void getTransform(Generator generator, Cell cell, Spawner spawner, Transform node, out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale)
        {
            outPosition = node.position;
            outRotation = node.rotation;
            outScale = node.localScale;
        }
    }
}
