// Stand-in for the Unity engine's GameObject: a named holder of components, with a Transform
// that places it in the scene.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool isStatic { get; set; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The first component that is a T, so a subclass answers for its base class.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Every component that is a T on this object and on all that lies below it.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            AddComponentsInChildren(this, found);
            return found.ToArray();
        }

        private static void AddComponentsInChildren<T>(GameObject gameObject, List<T> found)
        {
            foreach (Component component in gameObject.components)
            {
                if (component is T)
                {
                    found.Add((T)(object)component);
                }
            }

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                AddComponentsInChildren(gameObject.transform.GetChild(i).gameObject, found);
            }
        }
    }
}
