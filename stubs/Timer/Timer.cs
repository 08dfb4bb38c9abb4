// Stand-in for the external Timer component: counts its time down from its set total (or up from 0)
// in Update, by the scaled frame time.
using UnityEngine;

public class Timer : MonoBehaviour
{
    public enum CountMethod { CountDown, CountUp }

    public CountMethod countMethod = CountMethod.CountDown;
    // The total to count down from, or (counting up) the value at which to stop; 0 counts up without end.
    public int hours;
    public int minutes;
    public float seconds;

    public float timeRemaining;

    bool running;

    void Awake()
    {
        timeRemaining = countMethod == CountMethod.CountDown ? ReturnTotalSeconds() : 0f;
        running = true;
    }

    void Update()
    {
        if (!running) return;
        float total = ReturnTotalSeconds();
        if (countMethod == CountMethod.CountDown)
        {
            timeRemaining = Mathf.Max(0f, timeRemaining - Time.deltaTime);
            if (timeRemaining <= 0f) running = false;
        }
        else
        {
            timeRemaining += Time.deltaTime;
            if (total > 0f && timeRemaining >= total)
            {
                timeRemaining = total;
                running = false;
            }
        }
    }

    public float ReturnTotalSeconds() => hours * 3600f + minutes * 60f + seconds;
}
