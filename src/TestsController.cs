/*
 * When IsTesting is ticked in the Inspector, turns keyboard input, polled each frame in Update,
 * into test actions. RightArrow or LeftArrow held with a digit 0 to 7 picks a frames or background
 * theme name, which is stored in static fields that other code reads through the getters. J and G
 * toggle the active prize, H asks the jackpot history to show its notification, Z steps through
 * background scenes and V raises the stored super jackpot by 50. IsTestingGame and GetTestingMAC
 * let MacController use a configured MAC instead of the network card's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestsController : MonoBehaviour
{
    /// <summary>
    /// A combo counts as pressed only while every key in keys is held, so an empty keys list would
    /// count as pressed on every frame.
    /// </summary>
    [Serializable]
    public class KeyCombo
    {
        public List<KeyCode> keys;
        public Action callback;

        public KeyCombo(List<KeyCode> keys, Action callback)
        {
            this.keys = keys;
            this.callback = callback;
        }
    }

    [SerializeField]
    private bool IsTesting;

    [SerializeField]
    private BackgroundManager backgroundManager;

    JackpotHistory jackpotHistory;
    static TestsController Instance;

    int backgroundIndex = 0;

    public string testingMAC;

    /// <summary>
    /// Filled only in Awake and only when IsTesting is set; Update walks it every frame.
    /// </summary>
    List<KeyCombo> combos = new List<KeyCombo>();
    Action<string> OnFramesChanged;
    Action<string> OnBackgroundChanged;

    /// <summary>
    /// Static, so the chosen theme outlives this instance and is read through
    /// GetTestingFramesTheme. It stays "default" until a RightArrow combo fires.
    /// </summary>
    private static string framesTheme = "default";
    private static string backgroundTheme = "default";
    /// <summary>
    /// Maps each combo's digit key, Alpha0 to Alpha7, to the theme name passed to the frames or
    /// background handler.
    /// </summary>
    private Dictionary<int, string> testScenes = new()
    {
        {0, "default" },
        {1, "deporte" },
        {2, "desierto" },
        {3, "invierno" },
        {4, "oeste" },
        {5, "ruleta" },
        {6, "vegas" },
        {7, "zeus" },
    };
    private void Awake()
    {
        // Only the first instance registers; the static getters read that one.
        if(Instance == null) { Instance = this; }

        if (IsTesting)
        {
            // Combos invoke these delegates rather than the setters, so each fired combo ends in
            // UpdateThemeFrames or UpdateThemeBackground.
            OnFramesChanged += UpdateThemeFrames;
            OnBackgroundChanged += UpdateThemeBackground;

            #region FRAMES
            // TestScenes Default
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha0 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[0]);
            }));

            // TestScenes Deporte
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha1 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[1]);
            }));

            // TestScenes Desierto
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha2 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[2]);
            }));

            // TestScenes Invierno
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha3 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[3]);
            }));

            // TestScenes Oeste
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha4 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[4]);
            }));

            // TestScenes Ruleta
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha5 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[5]);
            }));

            // TestScenes Vegas
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha6 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[6]);
            }));

            // TestScenes Zeus
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.RightArrow, KeyCode.Alpha7 }, () =>
            {
                OnFramesChanged?.Invoke(testScenes[7]);
            }));
            #endregion

            #region BACKGROUND
            // TestScenes Default
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha0 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[0]);
            }));

            // TestScenes Deporte
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha1 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[1]);
            }));

            // TestScenes Desierto
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha2 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[2]);
            }));

            // TestScenes Invierno
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha3 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[3]);
            }));

            // TestScenes Oeste
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha4 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[4]);
            }));

            // TestScenes Ruleta
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha5 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[5]);
            }));

            // TestScenes Vegas
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha6 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[6]);
            }));

            // TestScenes Zeus
            AddCombo(new KeyCombo(new List<KeyCode> { KeyCode.LeftArrow, KeyCode.Alpha7 }, () =>
            {
                OnBackgroundChanged?.Invoke(testScenes[7]);
            }));
            #endregion
        }
    }

    public void UpdateThemeFrames(string theme)
    {
        framesTheme = theme;
    }

    public void UpdateThemeBackground(string theme)
    {
        backgroundTheme = theme;
    }

    public static string GetTestingFramesTheme() { return framesTheme; }
    public static string GetTestingBackgroundTheme() { return backgroundTheme; }

    public void SetJackpotHistory(JackpotHistory history)
    {
        jackpotHistory = history;
    }

    // Testing stuff
    void Update()
    {
        if (!IsTesting)
        {
            return;
        }

        // GetKey reports held keys, so a combo's callback fires on every frame that both keys stay
        // down; here that only stores the same theme again.
        foreach (var combo in combos)
        {
            if (IsComboPressed(combo))
            {
                combo.callback?.Invoke();
            }
        }

        #region Manage Premio Activo Desactivo
        // Each press flips the flag, and the IsPrizeActive setter acts only on a change. Every
        // press therefore sends terminal status and then either raises the prize event or restores
        // the main scene.
        if (Input.GetKeyDown(KeyCode.J))
        {
            JackpotManager.typeJackpot = "super-jackpot";
            GameManager.IsPrizeActive = !GameManager.IsPrizeActive;
        }

        // Same toggle as J, but with typeJackpot cleared.
        if (Input.GetKeyDown(KeyCode.G))
        {
            JackpotManager.typeJackpot = string.Empty;
            GameManager.IsPrizeActive = !GameManager.IsPrizeActive;
        }
        #endregion

        #region Jackpot History
        if (Input.GetKeyDown(KeyCode.H))
            jackpotHistory?.CheckShowNotification();
        #endregion

        #region Background Scene Changing
        if (Input.GetKeyDown(KeyCode.Z))
        {
            // An index with no named enum member still casts; ToString then returns its number,
            // and IsValidScene judges that.
            BackgroundScenes type = (BackgroundScenes)backgroundIndex;

            var scene = type.ToString();

            if (backgroundManager.IsValidScene(scene))
            {
                backgroundManager.StageBackgroundScene(scene);
            }
            else
            {
                // A reset followed by the increment leaves the index at 1, so after a wrap the
                // next press stages enum value 1.
                backgroundIndex = 0;
                backgroundManager.StageBackgroundScene("default");
            }

            backgroundIndex++;
        }
        #endregion

        #region Test Increase Super Jackpot Value
        if (Input.GetKeyDown(KeyCode.V))
        {
            // 1 is the jackpotID that GameManager.IdToType maps to the super-jackpot structure.
            int jackpotId = 1; // Super Jackpot
            var typeString = "super-jackpot"; // Super Jackpot
            // Throws KeyNotFoundException until CheckJackpotFromAPI has created the super-jackpot
            // entry.
            float value = GameManager.jackpotValues[typeString].prizeValue;
            // A rise always counts as an update, so this stores the old value plus 50, truncated
            // to int.
            GameManager.CheckJackpotFromAPI(jackpotId, (int)value + 50);
        }
        #endregion
    }

    private bool IsComboPressed(KeyCombo combo)
    {
        foreach (var key in combo.keys)
        {
            if (!Input.GetKey(key))
            {
                return false;
            }
        }

        return true;
    }

    public void AddCombo(KeyCombo combo)
    {
        combos.Add(combo);
    }

    /// <summary>
    /// Both getters dereference Instance, so a TestsController must have run Awake before they are
    /// called; MacController reads them when resolving its address.
    /// </summary>
    public static bool IsTestingGame() { return Instance.IsTesting; }
    public static string GetTestingMAC() { return Instance.testingMAC; }
}
