// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code. No UI is laid out
// here, so which pointers are over a UI object is state that a test sets.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>The event system enabled last; null when there is none.</summary>
        public static EventSystem current { get; set; }

        public bool sendNavigationEvents { get; set; }
        public int pixelDragThreshold { get; set; }

        /// <summary>Pointer (finger) ids that are over a UI object.</summary>
        public readonly HashSet<int> pointersOverGameObject = new HashSet<int>();

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointersOverGameObject.Contains(pointerId);
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (ReferenceEquals(current, this))
            {
                current = null;
            }
        }
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }

    public class TouchInputModule : MonoBehaviour
    {
    }
}
