// Stand-in for the Unity engine (UnityEngine.GameObject): not Unity's code, only what the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        /// <summary>Every live game object, in creation order; the frame step walks it.</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform));
            lock (all)
            {
                all.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return active && !destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Only this object's own components get Awake, OnEnable or OnDisable here, whatever the
        /// parents' state. Unity also messages the children whose activeInHierarchy changes, and
        /// sends nothing while a parent is inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            foreach (Component c in components.ToArray())
            {
                if (value && c.asleep)
                {
                    c.asleep = false;
                    PlayerLoop.SendMessage(c, "Awake");
                }
                Behaviour b = c as Behaviour;
                if (b != null && b.enabled)
                {
                    PlayerLoop.SendMessage(b, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (object attr in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = ((RequireComponent)attr).m_Type0;
                if (required != null && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            Component c = AddComponentInternal(type);
            // On an inactive object Awake waits for its activation.
            c.asleep = !active;
            // Awake here follows activeSelf only, so it runs under an inactive parent. Unity waits
            // until the object is active in the hierarchy.
            if (active)
            {
                PlayerLoop.SendMessage(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabled && activeInHierarchy)
            {
                PlayerLoop.SendMessage(c, "OnEnable");
            }
            return c;
        }

        private Component AddComponentInternal(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T && c != null)
                {
                    list.Add((T)(object)c);
                }
            }
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        private void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T && c != null)
                {
                    result.Add((T)(object)c);
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(includeInactive, result);
            }
        }

        internal override void OnDestroyed()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.OnDestroyed();
            }
            // The transform goes last: the other components still reach it while they are destroyed.
            Transform own = transform;
            foreach (Component c in components.ToArray())
            {
                if (!ReferenceEquals(c, own))
                {
                    c.OnDestroyed();
                }
            }
            base.OnDestroyed();
            own.SetParent(null);
            own.OnDestroyed();
            lock (all)
            {
                all.Remove(this);
            }
        }
    }
}
