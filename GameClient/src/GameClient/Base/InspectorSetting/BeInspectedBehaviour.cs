using System.Collections.Generic;
using UnityEngine;

namespace InspectorSetting
{
    /// <summary>
    /// Attached by InspectingTool so the editor can show the rows of the object on a game object.
    /// </summary>
    public class BeInspectedBehaviour : MonoBehaviour
    {
        public BeInspectedObject inspectedObject;

        public List<InspectingData> GetInspectingData()
        {
            return inspectedObject == null ? null : inspectedObject.GetInspectingData();
        }
    }
}
