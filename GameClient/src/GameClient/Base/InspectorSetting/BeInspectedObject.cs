using System.Collections.Generic;

namespace InspectorSetting
{
    /// <summary>
    /// Something that gives the inspector rows of debug data.
    /// </summary>
    public abstract class BeInspectedObject
    {
        private List<InspectingData> inspectingDataList = new List<InspectingData>();

        public abstract List<InspectingData> GetInspectingData();

        /// <summary>
        /// The object's own list, reused on every fetch; callers clear it before filling it.
        /// </summary>
        protected List<InspectingData> GetInspectingDataList()
        {
            return inspectingDataList;
        }
    }
}
