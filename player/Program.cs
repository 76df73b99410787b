// The start: hands the command-line extras (NAME=value) to the phone stand-in, builds the scene and runs the frame
// loop at Application.targetFrameRate, reading the person's commands from stdin (see README). It ends when the app
// calls setFinishCode, on `quit`, or when stdin ends.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        foreach (var arg in args)
        {
            int i = arg.IndexOf('=');
            // Only arguments with '=' after at least one character become extras. The value keeps
            // any later '=' ("A=b=c" gives A → "b=c"), and a repeated name keeps its last value.
            if (i > 0) Phone.Extras[arg.Substring(0, i)] = arg.Substring(i + 1);
        }

        var commands = new BlockingCollection<string>();
        // stdin is read on a background thread so a pending ReadLine never stalls frames.
        // CompleteAdding at end of input is what lets IsCompleted end the loop.
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();

        bool finished = false;
        Phone.Finished += code => finished = true;
        Scene.Build();

        float waiting = 0f;
        var clock = Stopwatch.StartNew();
        while (!finished)
        {
            // At most one command is taken per frame, and only after the last wait has run out and
            // Input.Busy is false. The engine steps every frame either way.
            if (waiting <= 0f && !Input.Busy)
            {
                if (commands.TryTake(out var line))
                {
                    if (!Run(line.Trim(), ref waiting)) break;
                }
                else if (commands.IsCompleted) break;
            }
            // A target rate of 60 gives frames of 1/60 s; a rate of 0 or below falls back to 30
            // frames per second.
            float frame = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            EngineLoop.Step(frame);
            // A wait counts down in frame steps, so "wait 1" at 30 fps holds commands for about 30
            // frames.
            waiting -= frame;
            // Sleeps only what is left of the frame. Restarting the clock after the sleep makes
            // the next measurement cover stepping and command handling.
            var sleep = frame - (float)clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            clock.Restart();
        }
        return 0;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static bool Run(string line, ref float waiting)
    {
        var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        var rest = parts.Length > 1 ? parts[1].Trim() : "";
        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "tap": if (!Phone.Tap(rest)) Console.WriteLine("no button or toggle at " + rest); break;
            case "type":
                // The last space splits path from text, so the path may hold spaces but the text
                // cannot. With no space, the whole rest is the path and empty text is typed.
                int space = rest.LastIndexOf(' ');
                var path = space > 0 ? rest.Substring(0, space) : rest;
                if (!Phone.Type(path, space > 0 ? rest.Substring(space + 1) : "")) Console.WriteLine("no input field at " + path);
                break;
            // Key names match KeyCode case-insensitively and an unknown name throws. drag, pinch,
            // swipe and wait also throw on missing or non-numeric words.
            case "key": Phone.Key(Enum.Parse<KeyCode>(rest, true)); break;
            case "drag": Phone.Drag(Number(words[0]), Number(words[1])); break;
            case "pinch": Phone.Pinch(Number(words[0])); break;
            case "swipe": Phone.Swipe(Number(words[0])); break;
            case "pause": Phone.Pause(); break;
            case "resume": Phone.Resume(); break;
            case "offline": Phone.Online = false; break;
            case "online": Phone.Online = true; break;
            // Replaces any remaining wait rather than adding to it.
            case "wait": waiting = Number(words[0]); break;
            case "screen": Console.WriteLine(Phone.Screen()); break;
            // Returning false makes Main leave the loop and return 0.
            case "quit": return false;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        return true;
    }
}
