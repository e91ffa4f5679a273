using UnityEngine;

namespace InspectorSetting
{
    public static class InspectingTool
    {
        /// <summary>
        /// An editor aid: in the editor the object is attached to gameObject through a
        /// BeInspectedBehaviour (InspectingUtil.ClearInspectors removes them there); elsewhere
        /// nothing is attached.
        /// </summary>
        public static void Inspect(BeInspectedObject obj, GameObject gameObject)
        {
            if (Application.isEditor)
            {
                BeInspectedBehaviour behaviour = gameObject.AddComponent<BeInspectedBehaviour>();
                behaviour.inspectedObject = obj;
            }
        }
    }
}
