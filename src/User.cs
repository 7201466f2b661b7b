/*
 * Holds a user's name, last-seen time, log lines and a random string ID, serializable so Unity can
 * store it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class User
{
    public void AssignUniqueID()
    {
        // Unity's integer Random.Range excludes the upper bound, so the ID is never int.MaxValue.
        uniqueID = Random.Range(int.MinValue, int.MaxValue).ToString();
    }

    public void AddLog(string s)
    {
        logs.Add(s);
    }

    public long lastSeenTime;
    public string username = "";
    public string uniqueID;
    public List<string> logs = new List<string>();
}
