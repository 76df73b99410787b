using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the app as the player does: the stand-in server on a free loopback port, a fresh scene built by
/// Scene.Build with the given intent extras, and the frame loop stepped without sleeping.
/// </summary>
public static class Game
{
    static int _port;

    public static void Start(params string[] extras) => Start(true, extras);

    public static void Start(bool freshPrefs, params string[] extras)
    {
        if (_port == 0)
        {
            _port = TournamentServer.Start(0);
            Environment.SetEnvironmentVariable("LIVE_SERVER", TournamentServer.BaseUrl + "palmgolf/");
            Environment.SetEnvironmentVariable("DATA_SERVER", TournamentServer.DataUrl);
        }
        TournamentServer.Reload();
        EngineLoop.Reset();
        ObserverSystem.Handler.ClearListener();
        if (freshPrefs)
        {
            PlayerPrefs.Path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
        }
        foreach (var extra in extras)
        {
            int i = extra.IndexOf('=');
            Phone.Extras[extra.Substring(0, i)] = extra.Substring(i + 1);
        }
        Scene.Build();
    }

    /// <summary>The debug game in replay, 2D unless graphic says 0, channel 051, with the download consent given.</summary>
    public static void StartDebugGame(string graphic = "1", string replay = "1", string round = "1")
    {
        Start("GAME_ID=2018040005", "ROUND=" + round, "REPLAY_TYPE=" + replay, "GRAPHIC_TYPE=" + graphic, "CH_CODE=051", "KEY_PACKAGENAME=parent");
        PlayerPrefs.SetInt("DOWNLOAD_2D", 1);
        PlayerPrefs.SetInt("DOWNLOAD_3D", 1);
        Assert.True(Until(() => Active(graphic == "0" ? "Panel_CourseView3D_2" : "Panel_CourseView2D_1")), Phone.Screen());
    }

    public static bool Until(Func<bool> condition, float seconds = 120f) => EngineLoop.RunUntil(() => { WaitForServer(); return condition(); }, seconds);

    public static void Run(float seconds)
    {
        int frames = (int)Math.Ceiling(seconds / EngineLoop.FrameTime - 1e-4);
        for (int i = 0; i < frames; i++)
        {
            WaitForServer();
            EngineLoop.Step(EngineLoop.FrameTime);
        }
    }

    // The stand-in server answers in no virtual time: the clock waits (up to 10 real seconds) for requests in flight,
    // so timings do not depend on how fast the machine is.
    static void WaitForServer()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (BestHTTP.HTTPManager.InFlightCount > 0 && clock.ElapsedMilliseconds < 10000) System.Threading.Thread.Sleep(1);
    }

    public static bool Active(string path)
    {
        var go = Phone.Find(path);
        return go != null && go.activeInHierarchy;
    }

    public static string Text(string path) => Phone.Find(path).GetComponent<UnityEngine.UI.Text>().text;

    public static void Tap(string path) => Assert.True(Phone.Tap(path), "no control at " + path + "\n" + Phone.Screen());

    public static GlobalData Data => Singleton<GlobalData>.Instance;
}
