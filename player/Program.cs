// The player: `dotnet run --project player -- URL [--gyro]` loads the main scene on the engine stand-in,
// runs frames in real time and runs the commands read from standard input between frames (see SCENE.md).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string url = Array.Find(args, a => !a.StartsWith("--"));
        if (url == null)
        {
            Console.Error.WriteLine("usage: Player URL [--gyro]");
            return 2;
        }
        EngineHost.Reset();
        EngineHost.supportsGyroscope = Array.IndexOf(args, "--gyro") >= 0;
        global::Main.URL = url.EndsWith("/") ? url : url + "/";
        MainScene.Load();

        var lines = new ConcurrentQueue<string>();
        bool ended = false;
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
            Volatile.Write(ref ended, true);
        });
        reader.IsBackground = true;
        reader.Start();

        var commands = new Commands(Console.Out);
        while (!EngineHost.quit)
        {
            EngineHost.Frame();
            if (EngineHost.quit) break;
            if (lines.TryDequeue(out string command)) commands.Execute(command);
            else if (Volatile.Read(ref ended) && lines.IsEmpty) break;
        }
        Console.Out.Flush();
        return 0;
    }
}
