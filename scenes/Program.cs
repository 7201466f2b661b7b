using System;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds the scene named on the command line and runs the engine loop,
/// taking console commands from standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !Scenes.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: Scenes participant | moderator | uploader FILE");
            return 2;
        }
        Func<bool> done = Scenes.Load(args[0], args[1..]);
        EngineLoop.Run(Console.In, done);
        return 0;
    }
}

/// <summary>
/// The scenes by name; Load builds one and answers when it has finished its work (never, for a
/// scene that runs until quit).
/// </summary>
public static class Scenes
{
    public static bool Exists(string name)
    {
        return name == "participant" || name == "moderator" || name == "uploader";
    }

    public static Func<bool> Load(string name, string[] args)
    {
        switch (name)
        {
            case "participant":
                EngineLoop.Load(() => ParticipantScene.Build());
                return () => false;
            case "moderator":
                EngineLoop.Load(() => ModeratorScene.Build());
                return () => false;
            default:
                QuestionUploader uploader = null;
                EngineLoop.Load(() => uploader = UploaderScene.Build(args[0]));
                return () => !uploader.uploadNextFrame;
        }
    }
}
