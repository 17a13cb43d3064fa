// Stand-in for the Unity engine's object model: Object, Component, MonoBehaviour,
// ScriptableObject, Coroutine and Texture2D. It holds only what the project's scripts call, so
// that they run under the .NET SDK without the engine.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object.
    /// </summary>
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Copies the object (for a component, its whole GameObject) and places the copy at the
        /// pose given, with no parent.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Copy(original);
            Transform copyTransform = TransformOf(copy);
            copyTransform.position = position;
            copyTransform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Copies the object (for a component, its whole GameObject) under parent, keeping the
        /// original's local pose.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T copy = Copy(original);
            TransformOf(copy).Attach(parent);
            return copy;
        }

        /// <summary>
        /// Takes a GameObject out of the scene by removing it from its parent.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.Attach(null);
            }
        }

        private static Transform TransformOf(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            return gameObject != null ? gameObject.transform : ((Component)obj).transform;
        }

        /// <summary>
        /// A GameObject is copied with its components and children and named "name(Clone)". A
        /// component is copied through its GameObject, and the copy's component at the same place
        /// is returned.
        /// </summary>
        private static T Copy<T>(T original) where T : Object
        {
            GameObject gameObject = original as GameObject;
            if (gameObject != null)
            {
                GameObject copy = CopyGameObject(gameObject);
                copy.name = gameObject.name + "(Clone)";
                return copy as T;
            }

            Component component = (Component)(Object)original;
            GameObject holderCopy = Copy(component.gameObject);
            return holderCopy.components[component.gameObject.components.IndexOf(component)] as T;
        }

        private static GameObject CopyGameObject(GameObject original)
        {
            GameObject copy = new GameObject(original.name);
            copy.isStatic = original.isStatic;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                if (component is Transform)
                {
                    continue;
                }

                Component componentCopy = (Component)component.MemberwiseClone();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
            }

            for (int i = 0; i < original.transform.childCount; i++)
            {
                CopyGameObject(original.transform.GetChild(i).gameObject).transform.Attach(copy.transform);
            }

            return copy;
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// Base of the project's scripts.
    /// </summary>
    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine to its end at once. A routine that it yields is run to its end in turn
        /// before the outer routine goes on.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                IEnumerator nested = routine.Current as IEnumerator;
                if (nested != null)
                {
                    StartCoroutine(nested);
                }
            }

            return new Coroutine();
        }
    }

    /// <summary>
    /// Base of the data assets.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    /// <summary>
    /// What StartCoroutine returns. Here the routine has already finished by then.
    /// </summary>
    public class Coroutine
    {
    }

    public class Texture2D : Object
    {
    }
}
