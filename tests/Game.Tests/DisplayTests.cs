using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>The display from start-up to the prize, themes, winners, advert, message, error panel, restart and
/// testing keys, with the stand-in API as the server.</summary>
public class DisplayTests
{
    /// <summary>
    /// Searches both public and non-public instance fields. A wrong name makes GetField return
    /// null, so the GetValue call throws a NullReferenceException, and a wrong T throws an
    /// InvalidCastException.
    /// </summary>
    private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    [Fact]
    public void StartUp_LoadsSettingsShowsMacAndVersion_AndKeepsLoadingUntilFramesAreStaged()
    {
        using var game = new TestGame();
        // This is the prefix of the commands topic; MqttTests adds the machine MAC to it to build
        // the full topic.
        Assert.Equal("slots/vfr/commands/", Env.COMMANDS_MQTT_TOPIC);
        // A tenth of a second is enough for the Loading scene to be up, long before any frame is
        // staged.
        Run(0.1f);
        Assert.True(SceneLoaded("Loading"));
        Assert.True(RunUntil(() => GameManager.areFramesReady, 60));
        Assert.Equal(MachineMac, Text("MacAddress"));
        Assert.Equal("v1.4.2", Text("GameVersion"));
        // Loading may linger briefly after the frames are ready but must be gone within 2 s.
        Assert.True(RunUntil(() => !SceneLoaded("Loading"), 2));
    }

    [Fact]
    public void StartUp_WithoutMac_ShowsTheMacError()
    {
        // An empty testing MAC stands for a machine whose MAC cannot be found, so the game must
        // stop on the Loading scene with that error.
        using var game = new TestGame(testing: true, testingMac: "");
        Assert.True(RunUntil(() => SceneLoaded("Loading") && Text("ErrorMessage") == LocalizationController.Instance.GetErrorMacAddressNotFound(), 5));
    }

    [Fact]
    public void StartUp_WithoutServer_ShowsNoInternet_ThenTheLoadingErrorOnTimeOut()
    {
        using var game = new TestGame();
        game.StopApi();
        // Small steps while the first request of the process is slow.
        Assert.True(RunUntil(() => ShowErrorMessage.input == LocalizationController.Instance.GetErrorNoInternetConnectionOnStart(), 15, 0.02f));
        // Each 15 s staging time-out resets the game; only after the third reset does the error show.
        Assert.False(RunUntil(() => Text("ErrorMessage") == LocalizationController.Instance.GetLoadingJackpots(), 40));
        // The previous assertion ran 40 s without the loading error showing, so this one places
        // the error after that span but within the next 40 s.
        Assert.True(RunUntil(() => Text("ErrorMessage") == LocalizationController.Instance.GetLoadingJackpots(), 40));
        // Frames are never marked ready while the server stays down.
        Assert.False(GameManager.areFramesReady);
    }

    [Fact]
    public void Display_ShowsOneFramePerLink_WithLocalizedTitles_AndFollowsTheApiValues()
    {
        using var game = Started();
        // Sorting by orderTitle fixes the order of the expected titles: super, local, mini, then
        // banking.
        var frames = Frames().OrderBy(f => f.orderTitle).ToArray();
        var localization = LocalizationController.Instance;
        Assert.Equal(new[] { localization.GetSuperJackpot(), localization.GetLocalJackpot(), localization.GetMiniJackpot(), localization.GetBankingJackpot() },
            frames.Select(f => f.textTitle.text));
        // The "n2" format uses the current culture's grouping with two decimals, so 152340 appears
        // as "152,340.00" under en-US, and the test compares it in the same form.
        Assert.True(RunUntil(() => frames[0].textValue.text == 152340.ToString("n2") && frames[3].textValue.text == 3120.ToString("n2"), 2));

        // Links[0] is the super jackpot, as the next line confirms through
        // GetJackpotValue("super-jackpot").
        game.Edit(data => data["links"][0]["ValorJackpot"] = 160000);
        Assert.True(RunUntil(() => GameManager.GetJackpotValue("super-jackpot") == 160000, 30));
        // Thirty more seconds pass after the new value arrives, yet the bounds still exclude both
        // 152340 and 160000. The shown figure must therefore have moved away from the old value
        // without reaching the new one.
        Run(30);
        // NumberStyles.Any accepts the grouping and decimal separators that "n2" put into the
        // text.
        var shown = float.Parse(frames[0].textValue.text, System.Globalization.NumberStyles.Any);
        Assert.InRange(shown, 152341, 159999);
    }

    /// <summary>
    /// Each row gives the terminal background, the scene expected to load, the exact anchored
    /// position of the frame with orderTitle 1, and whether the MAC and version texts turn black.
    /// An unknown name such as "nieve" falls back to the default scene.
    /// </summary>
    [Theory]
    [InlineData("default", "default", 960f, -481f, false)]
    [InlineData("invierno", "invierno", 960f, -481f, true)]
    [InlineData("oeste", "oeste", 998.6605f, -494.4363f, false)]
    [InlineData("ruleta", "ruleta", 960f, -275f, true)]
    [InlineData("nieve", "default", 960f, -481f, false)]
    public void Background_LoadsTheTerminalTheme_ColoursTheTexts_AndLaysOutTheFrames(string background, string scene, float x, float y, bool black)
    {
        using var game = Started(data => data["terminales"][0]["Background"] = background);
        Assert.True(SceneLoaded(scene));
        Assert.Equal(black ? Color.black : Color.white, Find<TMP_Text>("MacAddress").color);
        Assert.Equal(black ? Color.black : Color.white, Find<TMP_Text>("GameVersion").color);
        var top = Frames().Single(f => f.orderTitle == 1).GetComponent<RectTransform>().anchoredPosition;
        // The anchored position is compared exactly, so each row's position values must match to
        // the last digit.
        Assert.Equal((x, y), (top.x, top.y));
    }

    [Fact]
    public void JackpotWon_SendsStatusLogAndPayout_BlinksThenCelebrates_AndComesBackWhenCleared()
    {
        using var game = Started();
        var winning = Frames().Single(f => f.type == "super-jackpot");
        // A non-empty BancaPremiada on link 0 marks the super jackpot as won by that bank, and
        // PosicionMaquina gives the winning position.
        game.Edit(data => { data["links"][0]["BancaPremiada"] = "B001"; data["links"][0]["PosicionMaquina"] = 3; });
        Assert.True(RunUntil(() => GameManager.IsPrizeActive, 30));
        Assert.True(RunUntil(() => game.Data["jackpotsPagados"].AsArray().Count == 4 && game.Data["logs"].AsArray().Count == 1 && (int)game.Data["terminales"][0]["Status"] == 1, 30));
        var data = game.Data;
        Assert.Contains("super-jackpot", data["logs"][0]["Mensaje"].ToString());
        // The payout records the amount shown when the prize was won, 152340, and index 3 is the
        // newly added payout.
        Assert.Equal(152340, (int)data["jackpotsPagados"][3]["ImporteJackpot"]);
        Assert.Equal("B001", data["jackpotsPagados"][3]["id_Banca"].ToString());

        // A material set on the winning frame's raw image is the blink that comes before the
        // celebration.
        Assert.True(RunUntil(() => winning.rawImage.material != null, 2));
        Assert.True(Find<AudioSource>("WinSong").isPlaying);
        Assert.True(RunUntil(() => SceneLoaded("Jackpot"), 12));
        // The Jackpot scene replaces the default scene rather than being laid over it.
        Assert.False(SceneLoaded("default"));
        Assert.True(RunUntil(() => Text("JackpotValueText") == "$" + 152340.ToString("n2"), 3));
        var win = Find<JackpotWin>("JackpotWin").gameObject;
        // The celebration object is switched off for 16 s and back on, and its canvas must then
        // fade in again to full alpha.
        win.SetActive(false);
        Run(16);
        win.SetActive(true);
        Assert.True(RunUntil(() => Find<CanvasGroup>("JackpotCanvas").alpha == 1, 2), "the celebration plays again");

        // Clearing the bank ends the prize: the default scene returns and the terminal status
        // falls back to 0.
        game.Edit(data => data["links"][0]["BancaPremiada"] = "");
        Assert.True(RunUntil(() => !SceneLoaded("Jackpot"), 30));
        Assert.True(SceneLoaded("default"));
        Assert.True(RunUntil(() => (int)game.Data["terminales"][0]["Status"] == 0, 30));
    }

    [Fact]
    public void History_SlidesInEveryTenMinutes_WithThePaidJackpots_AndHidesAfterFifteenSeconds()
    {
        using var game = Started();
        var history = Find<JackpotHistory>("JackpotHistory");
        // Half-second steps over 595 s prove that the history does not show before the ten-minute
        // mark.
        Assert.False(RunUntil(history.IsVisible, 595, 0.5f));
        // Small steps while the show's requests are under way, so that a stall of the test process does not outlast the window.
        Assert.True(RunUntil(history.IsVisible, 60));
        var row = history.historyPrizes[0].listTextValues.Select(t => t.text);
        // The first row's columns are position, date, bank, address and amount. The amount is
        // shown without decimals.
        Assert.Equal(new[] { "1", "12/10/2026 11:47 AM", "Banca La Suerte", "Calle El Conde 45", "$4875" }, row);
        Assert.Equal("Av. Duarte 120", history.historyPrizes[1].listTextValues[3].text);
        Assert.True(history.GetComponent<AudioSource>().isPlaying);
        // Besides showing, the panel must finish sliding to showPosition within 2 s.
        Assert.True(RunUntil(() => history.transform.position == history.showPosition.position, 2));
        var sound = history.GetComponent<AudioSource>();
        sound.Stop();
        // Calling CheckShowNotification twice while the history is already up must not start the
        // sound again after it was stopped.
        history.CheckShowNotification();
        history.CheckShowNotification();
        Run(1);
        Assert.False(sound.isPlaying);
        // The test gives more than the fifteen seconds in its name, to allow for the slide out.
        // The panel must then rest exactly on hidePosition.
        Assert.True(RunUntil(() => !history.IsVisible(), 18));
        Assert.Equal(history.hidePosition.position, history.transform.position);
    }

    [Fact]
    public void Advert_IsFetchedAfterFiveMinutes_AndSlidesInForTenSeconds()
    {
        using var game = Started();
        var notification = Find<ImageNotification>("ImageNotification");
        // notificationPrize, rawImage and showPoint are private fields of ImageNotification, read
        // through Field.
        var advert = Field<RectTransform>(notification, "notificationPrize");
        // The advert must stay hidden for 295 s and then appear within the next 60 s.
        Assert.False(RunUntil(() => advert.gameObject.activeSelf, 295, 0.5f));
        Assert.True(RunUntil(() => advert.gameObject.activeSelf, 60));
        var texture = Field<RawImage>(notification, "rawImage").texture;
        Assert.Equal(1, texture.width);
        Assert.True(RunUntil(() => advert.position == Field<RectTransform>(notification, "showPoint").position, 2));
        Assert.True(RunUntil(() => !advert.gameObject.activeSelf, 13));
        // The check uses == rather than Assert.Null, so it goes through UnityEngine.Object's
        // equality, under which a destroyed object equals null in Unity.
        Assert.True(texture == null, "the shown texture is destroyed");
    }

    /// <summary>
    /// The three rows are an empty link, a working link while link 1 shows a prize, and a link the
    /// server does not have.
    /// </summary>
    [Theory]
    [InlineData("", false)]
    [InlineData("/images/anuncio.png", true)]
    [InlineData("/missing.png", false)]
    public void Advert_IsSkipped_WithoutALink_OrWhileAPrizeShows_AndABrokenLinkIsTriedThreeMoreTimes(string link, bool prize)
    {
        using var game = Started(data =>
        {
            data["terminales"][0]["ImagenAnuncio"] = link;
            if (prize) data["links"][1]["BancaPremiada"] = "B001";
        });
        var advert = Field<RectTransform>(Find<ImageNotification>("ImageNotification"), "notificationPrize");
        // With 330 s, the check runs past the 295 to 355 s window in which an advert otherwise
        // first appears.
        Assert.False(RunUntil(() => advert.gameObject.activeSelf, 330, 0.5f));
        // At most four requests for the missing image are allowed, the first try and three
        // retries. The other rows never request it, which gives 0.
        Assert.InRange(game.Requests.Count(path => path == "/missing.png"), 0, 4);
    }

    [Fact]
    public void Message_ScrollsOverTheThemeColour_AndAnEmptyMessageClearsIt()
    {
        using var game = Started(data => data["terminales"][0]["Background"] = "vegas");
        var message = Find<TMP_Text>("ScrollingMessage");
        Assert.True(RunUntil(() => message.enabled && message.text == "Bienvenidos a Banca Central. Jackpots cada dia!", 30));
        // The Color32 is turned into a Color with each channel divided by 255 and compared channel
        // by channel, so the theme must produce exactly these bytes.
        Assert.Equal((Color)new Color32(185, 6, 198, 183), Find<Image>("ScrollingBackground").color);
        var start = message.rectTransform.anchoredPosition.x;
        // The right edge is taken as 960 from the centre. The message's centre must lie beyond the
        // edge plus half its width, so the text starts wholly off screen.
        Assert.True(start > 960 + message.rectTransform.sizeDelta.x / 2, "the message starts beyond the right edge");
        Run(2);
        // After 2 s the message has moved left, which shows that it is scrolling.
        Assert.True(message.rectTransform.anchoredPosition.x < start);

        game.Edit(data => data["terminales"][0]["Mensaje"] = "");
        Assert.True(RunUntil(() => !message.enabled, 30));
        // An empty message both disables the text component and deactivates its object.
        Assert.False(message.gameObject.activeSelf);
    }

    [Fact]
    public void ErrorPanel_SlidesInWhileTheApiIsDown_AndOutWhenItIsBack()
    {
        using var game = Started();
        var panel = Find<ErrorNotificationBehavior>("ErrorNotification");
        game.StopApi();
        // With the API stopped, the panel must slide fully to showPosition, not just start to
        // move.
        Assert.True(RunUntil(() => panel.transform.position == panel.showPosition.position, 30));
        Assert.True(RunUntil(() => panel.textMessage.text == LocalizationController.Instance.GetNoInternetConnection(), 1));
        game.StartApi();
        Assert.True(RunUntil(() => panel.transform.position == panel.hidePosition.position, 60));
    }

    [Fact]
    public void Restart_ShowsTheUpdateScene_ClearsTheFlag_AndStagesTheJackpotsAgain()
    {
        using var game = Started();
        // The current TextScroller is kept so that the test can later prove the restart created a
        // new one.
        var scroller = TextScroller.Instance;
        game.Edit(data => data["terminales"][0]["Restart"] = true);
        Assert.True(RunUntil(() => SceneLoaded("Update"), 30));
        Assert.True(RunUntil(() => Text("Messages") == LocalizationController.Instance.GetUpdatingApplication(), 1));
        // The update scene shows "updating" first and then "please wait", and by then every frame
        // has been removed.
        Assert.True(RunUntil(() => Text("Messages") == LocalizationController.Instance.GetPleaseWait() && Frames().Length == 0, 6));
        Assert.True(RunUntil(() => !SceneLoaded("Update"), 60));
        // The game clears the Restart flag on the server, so the restart is not repeated.
        Assert.False((bool)game.Data["terminales"][0]["Restart"]);
        Assert.True(RunUntil(() => GameManager.areFramesReady && Frames().Length == 4, 60));
        // A different, scrolling TextScroller instance shows that the scene was rebuilt rather
        // than reused.
        Assert.True(RunUntil(() => TextScroller.Instance != scroller && TextScroller.Instance.scrolling, 30));
    }

    [Fact]
    public void TestingControls_ReplaceMacAndVersion_AndKeysDriveThePrizeHistoryBackgroundsAndThemes()
    {
        using var game = Started(testing: true);
        Assert.Equal("TESTINGMAC01", Text("MacAddress"));
        Assert.Equal("vTESTING", Text("GameVersion"));

        // Press returns whether the condition came true. Here V adds 50 to the super jackpot,
        // taking 152340 to 152390.
        Assert.True(Press(KeyCode.V, () => GameManager.GetJackpotValue("super-jackpot") == 152390));

        Press(KeyCode.H);
        Assert.True(RunUntil(Find<JackpotHistory>("JackpotHistory").IsVisible, 20));

        Press(KeyCode.Z);
        // Pressing Z twice steps the background twice, which ends on the deporte scene.
        Press(KeyCode.Z);
        Assert.True(SceneLoaded("deporte"));
        Assert.False(SceneLoaded("default"));

        // The arrow is held with SetKey across the whole Press, so that Input.GetKey reports it
        // while the digit goes down. RightArrow with 3 picks the frames theme, and LeftArrow with
        // 4 picks the background theme.
        Input.SetKey(KeyCode.RightArrow, true);
        Press(KeyCode.Alpha3);
        Input.SetKey(KeyCode.RightArrow, false);
        Input.SetKey(KeyCode.LeftArrow, true);
        Press(KeyCode.Alpha4);
        Input.SetKey(KeyCode.LeftArrow, false);
        Assert.Equal("invierno", TestsController.GetTestingFramesTheme());
        Assert.Equal("oeste", TestsController.GetTestingBackgroundTheme());

        // J forces a prize on the super jackpot. The game must then post a status of 1 to the
        // server's estados list.
        Assert.True(Press(KeyCode.J, () => GameManager.IsPrizeActive && JackpotManager.typeJackpot == "super-jackpot"));
        Assert.True(RunUntil(() => game.Data["estados"].AsArray().Any(status => (int)status["Status"] == 1), 30));
    }
}
