using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A fresh engine world with its own database file, and the loop stepped frame by frame.
/// </summary>
public static class TestWorld
{
    public static string Database;

    public static void Reset()
    {
        EngineLoop.Reset();
        Database = Path.Combine(Path.GetTempPath(), $"flipchart-test-{Guid.NewGuid():N}.json");
        Environment.SetEnvironmentVariable("FLIPCHART_DATABASE", Database);
    }

    public static void Frames(int count, float dt = 0.05f)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Step(dt);
        }
    }

    /// <summary>
    /// Steps until the condition holds, failing after a number of frames.
    /// </summary>
    public static void Until(Func<bool> condition, int maxFrames = 2000, float dt = 0.05f)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            EngineLoop.Step(dt);
        }
        if (!condition())
        {
            throw new TimeoutException("condition never held");
        }
    }

    public static JObject Stored()
    {
        return JObject.Parse(File.ReadAllText(Database));
    }
}
