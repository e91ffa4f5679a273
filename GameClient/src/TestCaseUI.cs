using UnityEngine;

/// <summary>
/// Test UI switched by the "Event_GUI_fps" event: while showType is not empty it measures the frame
/// rate over one-second spans of real time and keeps it as fps and as text.
/// </summary>
public class TestCaseUI : MonoBehaviour
{
    public string showType = string.Empty;
    public float fps;
    public string text = string.Empty;

    private int frames;
    private float beginTime;

    void Start()
    {
        // The first span starts when the component does, not when the clock did.
        beginTime = RealTime.GetInstance().time;
    }

    void Update()
    {
        float now = RealTime.GetInstance().time;
        if (string.IsNullOrEmpty(showType))
        {
            // Hidden: the count starts again when shown.
            frames = 0;
            beginTime = now;
            text = string.Empty;
            return;
        }
        frames++;
        if (now - beginTime >= 1f)
        {
            fps = frames / (now - beginTime);
            text = string.Format("fps:{0:F1}", fps);
            frames = 0;
            beginTime = now;
        }
    }
}
