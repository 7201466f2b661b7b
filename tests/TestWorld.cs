using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Mirror;
using Newtonsoft.Json.Linq;
using Tamarin.FirebaseX;
using UnityEngine;

/// <summary>
/// A fresh engine world with its own database file, and the loop stepped frame by frame.
/// </summary>
public static class TestWorld
{
    public static string Database;
    public static EngineConsole Console;

    /// <summary>
    /// Stops any network left running, empties the world, and gives the test its own database
    /// file (holding set, when given) and port.
    /// </summary>
    public static void Reset(SessionSettings set = null)
    {
        new GameObject("Stopper").AddComponent<NetworkManager>().StopHost();
        EngineLoop.Reset();
        Console = new EngineConsole(null);
        Database = Path.Combine(Path.GetTempPath(), $"flipchart-test-{Guid.NewGuid():N}.json");
        Environment.SetEnvironmentVariable("FLIPCHART_DATABASE", Database);
        Environment.SetEnvironmentVariable("FLIPCHART_PORT", new System.Random().Next(20000, 40000).ToString());
        if (set != null)
        {
            new FirebaseDatabase().SetRawAsync("questionSet", set).Wait();
        }
    }

    /// <summary>
    /// Types console commands and runs frames until they are done.
    /// </summary>
    public static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Console.Enqueue(line);
        }
        for (int i = 0; i < 5000 && !Console.Idle; i++)
        {
            EngineLoop.Step(0.05f, Console.RunPending);
        }
        EngineLoop.Step(0.05f, Console.RunPending);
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

    /// <summary>
    /// Starts the scenes program in a process of its own, on this test's database and port; each
    /// line it prints goes to output.
    /// </summary>
    public static Process Scene(string name, ConcurrentQueue<string> output = null)
    {
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Scenes.dll"));
        info.ArgumentList.Add(name);
        Process process = Process.Start(info);
        process.OutputDataReceived += (sender, e) => output?.Enqueue(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// Runs frames in real time until the condition holds, for work that crosses processes.
    /// </summary>
    public static void RealTimeUntil(Func<bool> condition, double seconds = 30)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                throw new TimeoutException("condition never held");
            }
            EngineLoop.Step(0.02f);
            System.Threading.Thread.Sleep(5);
        }
    }

    public static JObject Stored()
    {
        return JObject.Parse(File.ReadAllText(Database));
    }
}
