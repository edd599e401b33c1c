/*
 * Loads themed background scenes additively on top of a started game, steps the engine loop, and
 * checks the motion, spawning, animation and text colour each theme produces, finding objects by
 * name. Track and the RunUntil loops sample values on every step so that peaks and ranges can be
 * checked after the run. The last test checks that the objects meant to survive scene changes stay
 * single.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>The behaviours of the themed background scenes, as the player builds them.</summary>
public class ThemeTests
{
    private static TestGame WithScenes(params string[] themes)
    {
        var game = Started();
        // Loading additively keeps the running game's scenes loaded under each theme.
        foreach (var theme in themes) SceneManager.LoadScene(theme, LoadSceneMode.Additive);
        return game;
    }

    /// <summary>Runs the loop and records the least and the most a value reaches.</summary>
    private static (float min, float max) Track(Func<float> value, float seconds, float step = 0.1f)
    {
        float min = value(), max = min;
        // The predicate always returns false, so the loop runs for the full time and serves only
        // to sample the value on each step.
        RunUntil(() => { min = Math.Min(min, value()); max = Math.Max(max, value()); return false; }, seconds, step);
        return (min, max);
    }

    private static Transform Object(string name) => Find<Transform>(name);
    /// <summary>
    /// Names are matched exactly, so spawned copies are counted under their "(Clone)" names.
    /// </summary>
    private static int Count(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    [Fact]
    public void Themes_OscillateRotateFadeFlipAndColourTheirObjects()
    {
        // The screen is 1280 by 720 for the first step and 1920 by 1080 after it, and the exact
        // Score size checked below depends on that order.
        Screen.currentResolution = new Resolution { width = 1280, height = 720 };
        using var game = WithScenes("oeste", "ruleta", "invierno", "zeus", "vegas");
        Run(0.1f);
        Screen.currentResolution = new Resolution { width = 1920, height = 1080 };

        var coin = Object("Coin");
        var wheel = Object("Wheel");
        var cabin = Object("Cabin");
        // Over five seconds the coin's height should swing by 30 to about 40 units.
        var (low, high) = Track(() => coin.position.y, 5);
        Assert.InRange(high - low, 30f, 40.01f);
        Assert.NotEqual(0f, wheel.eulerAngles.z);
        Assert.NotEqual(0f, Object("CableWheel").localRotation.eulerAngles.z);
        // Adding 180, taking the remainder and subtracting 180 maps the angle into -180 to 180, so
        // a cabin near 0 or 360 degrees reads near zero. The cabin stays within two degrees of
        // level while its wheels turn.
        Assert.InRange((cabin.rotation.eulerAngles.z + 180f) % 360f - 180f, -2f, 2f);

        var glow = Object("Glow");
        Assert.InRange(glow.childCount, 1, 3);
        Assert.Contains(glow.Cast<Transform>(), child => child.GetComponent<Image>().color.a > 0f);

        var cowboy = Object("Cowboy");
        Assert.True(RunUntil(() => Math.Abs(cowboy.rotation.eulerAngles.y - 180f) < 0.5f, 8));
        // Four zero-length steps check that the cowboy keeps its heading when no time passes.
        for (int i = 0; i < 4; i++) EngineLoop.Step(0f);
        Assert.True(Math.Abs(cowboy.rotation.eulerAngles.y - 180f) < 0.5f, "a still cowboy keeps facing");

        Assert.Equal((1504.079f, 322.69f), (((RectTransform)Object("Score")).sizeDelta.x, ((RectTransform)Object("Score")).sizeDelta.y));
        // The dictionary is keyed by scene name, so it throws if any theme has more than one
        // TextByBackgroundColor.
        var texts = UnityEngine.Object.FindObjectsOfType<TextByBackgroundColor>()
            .ToDictionary(t => t.gameObject.scene.name, t => t.GetComponent<TMP_Text>().color);
        Assert.All(new[] { "ruleta", "invierno", "zeus" }, theme => Assert.Equal(Color.black, texts[theme]));
        Assert.Equal(Color.white, texts["vegas"]);
    }

    [Fact]
    public void Themes_SpawnMoveAndRemoveTheirObjects_AndTriggerTheirAnimations()
    {
        using var game = WithScenes("desierto", "invierno", "zeus", "deporte");
        var camel = Find<Animator>("Camel");
        var lightning = Find<Image>("Lightning");
        var blank = lightning.sprite;
        var sandstorm = Find<SandstromController>("Sandstorm");
        Assert.False(Find<ParticleSystem>("SandLeft").isPlaying);
        // The left sand is not playing at first and is playing after forty calls.
        for (int i = 0; i < 40; i++) sandstorm.ParticleOnLeft();
        Assert.True(Find<ParticleSystem>("SandLeft").isPlaying);

        var snowCars = Object("SnowCars");
        var ball = Object("Ball");
        bool blinked = false, flashed = false;
        int fish = 0, elephants = 0, cars = 0;
        float ballX = ball.position.x;
        // Three hundred seconds at tenth-second steps, recording the peak of each count and the
        // ball's furthest x.
        RunUntil(() =>
        {
            blinked |= camel.GetBool("Blink");
            flashed |= lightning.sprite != blank;
            fish = Math.Max(fish, Count("Fish(Clone)"));
            elephants = Math.Max(elephants, Count("Elephant(Clone)"));
            cars = Math.Max(cars, snowCars.childCount);
            ballX = Math.Max(ballX, ball.position.x);
            return false;
        }, 300, 0.1f);
        Assert.True(blinked && flashed);
        Assert.True(fish > 0 && elephants > 0);
        // The snow cars reach five at most and are all gone by the end.
        Assert.Equal(5, cars);
        Assert.Equal(0, snowCars.childCount);
        Assert.InRange(ballX, 1000f, 1800f);
        // The player ends at PlayerFinal's x and its oscillation is left enabled.
        Assert.Equal(Object("PlayerFinal").position.x, Object("Player").position.x, 0.01f);
        Assert.True(Find<OscillationMovement>("Player").enabled);
    }

    [Fact]
    public void DontDestroyOnLoad_KeepsOneMusicObject_AcrossBackgroundChanges()
    {
        using var game = Started();
        // Unloading the default scene leaves the single Music object, and loading it again does
        // not add a second.
        SceneManager.UnloadSceneAsync("default");
        Assert.Equal(1, Count("Music"));
        SceneManager.LoadScene("default", LoadSceneMode.Additive);
        Assert.Equal(1, Count("Music"));
        new GameObject("Lights").AddComponent<DontDestroyOnLoadObject>();
        Assert.Equal(1, Count("Lights"));
    }
}
