using System.Linq;
using UnityEngine;

public class TimeManager : Manager<TimeManager>
{
    /// <summary>
    /// Target time scale for fixed update, normally 60 times per second else scaled by this timescale, just used for calculation.
    /// </summary>
    public float BaseFixedDeltaTime = 1f / 60f;
    [SerializeField]
    private float currentTimescale;
    public float CurrentTimescale => currentTimescale;
    /// <summary>
    /// All timescale requests from monobehaviour to timescale to time remaining
    /// </summary>
    public ListDict2<MonoBehaviour, float, float> TimescaleRequests = new ListDict2<MonoBehaviour, float, float>(20);

    void Start()
    {
        prevRealtime = Time.realtimeSinceStartup;
    }
    float prevRealtime;
    void LateUpdate()
    {
        // Real time, so timed requests still expire while timescale is zero.
        float deltaTime = Time.realtimeSinceStartup - prevRealtime;
        prevRealtime = Time.realtimeSinceStartup;
        int lastValidIndex = TimescaleRequests.Values2.Count - 1;
        // Only the newest request counts down; zero remaining time means no limit.
        if (lastValidIndex >= 0 && TimescaleRequests.Values2[lastValidIndex] != 0)
        {
            TimescaleRequests.Values2[lastValidIndex] -= deltaTime;
            if (TimescaleRequests.Values2[lastValidIndex] <= 0)
                TimescaleRequests.RemoveAt(lastValidIndex);
        }
        for (var i = 0; i < TimescaleRequests.Count; i++)
        {
            if (TimescaleRequests.Keys[i] == null)
            {
                TimescaleRequests.RemoveAt(i);
                // Keeps the shifted entry from being skipped; destroyed requesters compare equal
                // to null.
                i--;
            }
        }
        // No requests means normal speed, 1.
        currentTimescale = TimescaleRequests.Values1.LastOrDefault(1f);
        Time.timeScale = currentTimescale;
        // A timescale of 0.5 gives 1/120 s steps.
        Time.fixedDeltaTime = BaseFixedDeltaTime * currentTimescale;
    }
}
