namespace InspectorSetting
{
    /// <summary>
    /// One inspector row: a name and its value as text.
    /// </summary>
    public class InspectingData
    {
        public string name;
        public string value;
    }
}
