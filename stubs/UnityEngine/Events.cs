// Stand-in for the Unity engine (UnityEngine.Events, attributes): not Unity's code.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Calls its listeners, in the order they were added, on Invoke.</summary>
    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            if (listeners != null)
            {
                listeners();
            }
        }
    }

    /// <summary>
    /// This is an empty class here, unlike Unity's, which has AddListener and an Invoke that takes
    /// a T0 argument.
    /// </summary>
    public abstract class UnityEvent<T0>
    {
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
