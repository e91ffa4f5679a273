using System.Diagnostics;

/// <summary>
/// Real time since start and of the last frame, in seconds, read from the system clock, so pausing
/// or scaling game time does not touch it. Driver steps it every Update.
/// </summary>
public class RealTime
{
    private static RealTime instance;
    private Stopwatch clock = Stopwatch.StartNew();

    public float time { get; private set; }
    public float deltaTime { get; private set; }

    public static RealTime GetInstance()
    {
        if (instance == null)
        {
            instance = new RealTime();
        }
        return instance;
    }

    public void Update()
    {
        float now = (float)clock.Elapsed.TotalSeconds;
        deltaTime = now - time;
        time = now;
    }

    /// <summary>
    /// The clock stops; a later GetInstance starts a new one from zero.
    /// </summary>
    public void OnApplicationQuit()
    {
        clock.Stop();
        instance = null;
    }
}
