using System;
using UnityEngine;

/// <summary>
/// FixedTimeCheckIn - Used with GameStateInterface.cs to determine if 
/// we've waited long enough to check in with the database and see if 
/// there's any data that we should upload
/// </summary>
public class FixedTimeCheckIn
{
    /// <summary>
    /// Last time a check occured
    /// </summary>
    public DateTime lastCheckIn;

    /// <summary>
    /// Sets up a new instance of this object.
    /// </summary>
    public FixedTimeCheckIn()
    {
        // Starting the clock at construction means the first check-in comes only after a full
        // interval.
        lastCheckIn = DateTime.UtcNow;
    }

    /// <summary>
    /// Seconds before a check can occur
    /// </summary>
    public float secondsToCheckIn = 1f;

    /// <summary>
    /// ShouldCheckIn - == true when a certain number of seconds 
    /// has passed since the last check-in.
    /// </summary>
    /// <returns></returns>
    public bool ShouldCheckIn()
    {
        // The test is strictly greater than. With the default of 1, this turns true once more than
        // a second has passed, and it stays true until Reset is called.
        return (DateTime.UtcNow - lastCheckIn).TotalSeconds > secondsToCheckIn;
    }

    /// <summary>
    /// Reset - Used to reset the last check-in time
    /// </summary>
    public void Reset()
    {
        lastCheckIn = DateTime.UtcNow;
    }
}
