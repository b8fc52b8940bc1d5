/*
 * Accumulates play time in milliseconds across pauses using a Stopwatch. Start must run before
 * Pause or Stop, because only Resume creates the stopwatch.
 */
using System.Diagnostics;

public class PlayTime {

    private Stopwatch playStopWatch;
    private float actualTime;

    public void Start() {

        actualTime = 0f;
        Resume();
    }

    public float Stop() {

        Pause();
        return actualTime;
    }

    public void Pause() {

        playStopWatch.Stop();
        actualTime += playStopWatch.ElapsedMilliseconds;
        playStopWatch.Reset();
    }

    public void Resume() {
        playStopWatch = Stopwatch.StartNew();
    }
}
