// The app as the player starts it, for the tests: a fresh engine world with its own persistentDataPath, the main
// scene built by the player's MainScene, the player's commands, and the stand-in tours server in this process.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public sealed class App
{
    /// <summary>
    /// Started on first use of ServerUrl and shared by every App in the test process.
    /// </summary>
    static ToursApi.Server server;
    static int serverPort;

    public readonly Main main;
    public readonly Commands commands;
    public readonly StringWriter output = new StringWriter();
    public readonly string dataPath;

    public static string ServerUrl
    {
        get
        {
            if (server == null)
            {
                serverPort = FreePort();
                server = ToursApi.Server.Start(serverPort);
            }
            return "http://127.0.0.1:" + serverPort + "/";
        }
    }

    // A URL where nothing answers: the server is down.
    public static string DeadUrl
    {
        get { return "http://127.0.0.1:" + FreePort() + "/"; }
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the port can be
        // handed on.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public App(string url = null, string dataPath = null, bool gyro = false)
    {
        EngineHost.Reset();
        // A new folder per App unless one is given; Restart passes the old one so saved data
        // carries over.
        this.dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "tours-tests", Guid.NewGuid().ToString("N"));
        EngineHost.persistentDataPath = this.dataPath;
        EngineHost.supportsGyroscope = gyro;
        // Static, so cleared here to keep images of an earlier App out of this one.
        ImageLoader.imageCache = null;
        // Set before the scene is built.
        Main.URL = url ?? ServerUrl;
        main = MainScene.Load();
        commands = new Commands(output);
    }

    // The next start of the app on the same device.
    public App Restart(string url = null, bool gyro = false)
    {
        // The gyroscope setting is not carried over: it is false unless given again.
        return new App(url ?? Main.URL, dataPath, gyro);
    }

    public void Do(params string[] lines)
    {
        foreach (string line in lines) commands.Execute(line);
    }

    public GameObject Find(string what)
    {
        return commands.Find(what);
    }

    public T Get<T>(string what)
    {
        GameObject go = Find(what);
        // Fails with a readable message instead of a NullReferenceException on the next line.
        Assert.True(go != null, what + " is not on the screen");
        return go.GetComponent<T>();
    }

    public void Wait(float seconds)
    {
        EngineHost.Run(seconds);
    }

    // Runs frames until the condition holds, failing after that many seconds.
    public void Until(Func<bool> condition, float seconds = 10f, string what = "condition")
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && watch.Elapsed.TotalSeconds < seconds) EngineHost.Frame();
        // Checked once more so a condition that comes true on the last frame still passes.
        Assert.True(condition(), what + " did not happen in " + seconds + " s");
    }

    // Through the intro by its next button to the apartments of complex 21.
    public void OpenApartments()
    {
        Until(() => main.dataReaded, what: "data read");
        Until(() =>
        {
            // Clicks again on every check while the intro is up, 0.3 s apart, so an intro of
            // several steps is passed through.
            if (main.intro.gameObject.activeSelf) Do("click NextButton", "wait 0.3");
            return main.apartmentsPage.gameObject.activeSelf && !main.intro.gameObject.activeSelf;
        }, what: "apartments page");
        Wait(0.5f);
    }

    // Opens an apartment's VR page by its label and waits for its first panorama.
    public void OpenApartment(string label)
    {
        OpenApartments();
        Do("click " + label);
        Until(() => main.vrScene.panoramaLoader.status == PanoramaLoader.LoadingStatus.COMPLETE
            && main.vrScene.panoramaLoader.material.color.r == 1f, what: "panorama shown");
    }

    public string Show()
    {
        var text = new StringWriter();
        // Its own writer, so this text does not end up in the app's output.
        new Commands(text).Execute("show");
        return text.ToString();
    }
}
