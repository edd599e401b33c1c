// The player: does Unity's part for the game scripts. It builds the scenes, runs the frame loop on real
// time until Application.Quit or Ctrl+C, feeds typed keys to Input and prints what the screen shows.
// Usage: Player [--testing MAC]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private static readonly Dictionary<KeyCode, float> held = new Dictionary<KeyCode, float>();

    public static void Main(string[] args)
    {
        int testing = Array.IndexOf(args, "--testing");
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; EngineLoop.Post(Application.Quit); };
        new Thread(ReadKeys) { IsBackground = true }.Start();

        Scenes.Load(testing >= 0, testing >= 0 && testing + 1 < args.Length ? args[testing + 1] : "TESTINGMAC01");

        var clock = Stopwatch.StartNew();
        double last = 0, printed = -1;
        string shown = "";
        while (!EngineLoop.QuitRequested)
        {
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.Step((float)(now - last));
            last = now;
            lock (held)
            {
                foreach (var key in held.Where(k => k.Value <= Time.time).Select(k => k.Key).ToList())
                {
                    held.Remove(key);
                    Input.SetKey(key, false);
                }
            }

            var screen = Screen();
            if (screen != shown && now - printed >= 1)
            {
                Console.WriteLine(screen);
                shown = screen;
                printed = now;
            }
        }
        EngineLoop.Step(0.1f);
    }

    private static string Screen()
    {
        var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
        var texts = UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).Select(t => $"  {t.name}: {t.text}");
        return $"== Screen [{string.Join(", ", scenes)}]\n{string.Join("\n", texts)}";
    }

    /// <summary>Letters, digits and arrows; each is held for 0.6 s so that an arrow then a digit make a combo.</summary>
    private static void ReadKeys()
    {
        while (true)
        {
            KeyCode key;
            if (Console.IsInputRedirected)
            {
                int c = Console.In.Read();
                if (c < 0) return;
                key = char.IsLetterOrDigit((char)c) ? (KeyCode)char.ToLowerInvariant((char)c) : KeyCode.None;
            }
            else
            {
                var info = Console.ReadKey(true);
                key = info.Key switch
                {
                    ConsoleKey.RightArrow => KeyCode.RightArrow,
                    ConsoleKey.LeftArrow => KeyCode.LeftArrow,
                    _ => char.IsLetterOrDigit(info.KeyChar) ? (KeyCode)char.ToLowerInvariant(info.KeyChar) : KeyCode.None,
                };
            }
            if (key == KeyCode.None) continue;
            lock (held)
            {
                Input.SetKey(key, true);
                held[key] = Time.time + 0.6f;
            }
        }
    }
}
