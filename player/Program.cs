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
using UnityEngine.UI;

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

    /// <summary>The loaded scenes, then every text and picture that a viewer of the 1920×1080 screen sees.</summary>
    private static string Screen()
    {
        var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
        var shown = UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.enabled && OnScreen(g.rectTransform)).Select(Line).Where(line => line != null);
        return $"== Screen [{string.Join(", ", scenes)}]\n{string.Join("\n", shown)}";
    }

    /// <summary>Whether the rect, its position give or take half its size, overlaps the screen.</summary>
    private static bool OnScreen(RectTransform rect) =>
        Math.Abs(rect.position.x - 960) < 960 + rect.sizeDelta.x / 2 && Math.Abs(rect.position.y - 540) < 540 + rect.sizeDelta.y / 2;

    private static string Line(Graphic graphic) => graphic switch
    {
        TMP_Text text when string.IsNullOrEmpty(text.text) => null,
        TMP_Text text when text.color == Color.white => $"  {text.name}: {text.text}",
        TMP_Text text => $"  {text.name} [#{string.Concat(new[] { text.color.r, text.color.g, text.color.b }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")))}]: {text.text}",
        Image image => $"  {image.name}: {(string.IsNullOrEmpty(image.sprite?.name) ? Size(image.sprite?.texture) : image.sprite.name)}",
        RawImage raw => $"  {raw.name}: {Size(raw.texture)}",
        _ => null,
    };

    private static string Size(Texture texture) => texture == null ? "none" : $"{texture.width}x{texture.height}";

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
