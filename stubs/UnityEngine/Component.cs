// Stand-in for the Unity engine (Component, Behaviour, Transform, RectTransform): not Unity's code, only what the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool asleep;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            gameObject.GetComponentsInChildren(includeInactive, result);
        }

        internal override void OnDestroyed()
        {
            if (destroyed)
            {
                return;
            }
            Behaviour b = this as Behaviour;
            if (b != null && b.enabled && gameObject.activeInHierarchy)
            {
                PlayerLoop.SendMessage(this, "OnDisable");
            }
            PlayerLoop.SendMessage(this, "OnDestroy");
            base.OnDestroyed();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    PlayerLoop.SendMessage(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        /// <summary>
        /// This only moves the transform between the two child lists, since there is no position to
        /// keep, unlike Unity's SetParent, which keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (m_parent != null)
            {
                m_parent.children.Remove(this);
            }
            m_parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        /// <summary>Finds a descendant by a '/'-separated path of child names.</summary>
        public Transform FindChild(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }
    }

    /// <summary>
    /// A UI object's layout, added as a component of its own (GetComponent&lt;RectTransform&gt;
    /// finds it); the object's transform stays a plain Transform.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }
}
