/*
 * Holds the global time multiplier and a game clock; each change to the multiplier notifies every
 * timable in the controller's list.
 */
using UnityEngine;

public class GameTime
{
    [Range(0, 1)]
    static float gTime = 1f;

    public static float GClock;

    public static float GTime
    {
        get => gTime;
        set
        {
            gTime = value;
            SetTime();
        }
    }

    static ITimable[] AllTimable;

    static void SetTime()
    {
        foreach (ITimable T in GameControl.Control.AllTimables)
        {
            T.SetTime();
        }
    }
}
