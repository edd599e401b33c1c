/*
 * Drives additive scene loading. Startup shows the Loading scene, reloads the UI scene and waits
 * for GameManager.areFramesReady, then removes the Loading scene, or shows an error after 35
 * seconds. A 15-second watchdog runs alongside. If frames are still not ready, it may wait longer
 * while frames are being staged, reset the game up to maxStagingAttempts times, or show the error.
 * The prize path waits for frames and a jackpot type, runs the prize for ten seconds, and then
 * swaps the background scene for the Jackpot scene; ReestablishMainScene reverses that swap.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
public class SceneController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; the static members dereference it, so they must not run
    /// before Awake.
    /// </summary>
    public static SceneController Instance;
    // objects
    [SerializeField] private BackgroundManager backgroundManager;
    [SerializeField] private JackpotManager jackpotManager;

    //scene names
    private readonly string JACKPOT_SCENE = "Jackpot";
    private readonly string UI_SCENE = "UI";
    private readonly string LOADING_SCENE = "Loading";
    private readonly string UPDATE_SCENE = "Update";

    // loading attempt
    private int maxStagingAttempts = 3;
    /// <summary>
    /// Counts watchdog-triggered resets; cleared when frames become ready or when both local
    /// folders are deleted.
    /// </summary>
    private int loadingAttempt;
    /// <summary>
    /// Handle of the running readiness check, kept so the watchdog can stop it before resetting the
    /// game.
    /// </summary>
    private Coroutine mainSceneLoadingCheck;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        Initialization();
    }

    public static void Initialization()
    {
        StageLoadingScene(true);
        Instance.StartCoroutine(Instance.StageUIScene());
        Instance.mainSceneLoadingCheck = Instance.StartCoroutine(Instance.CheckForMainSceneDoneLoading());
    }


    public static void GoToJackpot()
    {
        Instance.TriggerPrizeSequence();
    }

    public void TriggerPrizeSequence()
    {
        StartCoroutine(Instance.StartJackpotSequence());
    }

    public IEnumerator StartJackpotSequence()
    {
        // Waits until frames are ready and typeJackpot is neither null nor empty.
        yield return new WaitUntil(() => (GameManager.areFramesReady && JackpotManager.typeJackpot != null && JackpotManager.typeJackpot != string.Empty));
        jackpotManager.TriggerStartPrize();

        yield return new WaitForSeconds(10f);
        jackpotManager.TriggerEndPrize();

        // The current background scene is unloaded before the Jackpot scene loads additively, and
        // a 0.2-second pause separates showing the jackpot elements from that load.
        Instance.backgroundManager.UnloadCurrentScene();

        AssetManager.ShowJackpotElements();
        yield return new WaitForSeconds(0.2f);
        SceneManager.LoadScene(Instance.JACKPOT_SCENE, LoadSceneMode.Additive);
    }

    public static void ReestablishMainScene()
    {
        // The unload is asynchronous and not awaited, so the background reload starts while the
        // Jackpot scene may still be leaving.
        SceneManager.UnloadSceneAsync(Instance.JACKPOT_SCENE);
        Instance.backgroundManager.LoadCurrentScene();
        AssetManager.HideJackpotElements();
    }

    public static bool IsJackpotSceneActive()
    {
        return Instance.IsSceneLoaded(Instance.JACKPOT_SCENE);
    }

    public static bool IsUISceneActive()
    {
        return Instance.IsSceneLoaded(Instance.UI_SCENE);
    }

    /// <summary>
    /// Linear scan of the loaded scenes by exact, case-sensitive name; returns false when none
    /// match.
    /// </summary>
    public bool IsSceneLoaded(string sceneName)
    {
        var sceneCount = SceneManager.sceneCount;
        for (var index = 0; index < sceneCount; index++)
        {
            if (SceneManager.GetSceneAt(index).name.Equals(sceneName))
            {
                return true;
            }
        }

        return false;
    }

    public IEnumerator StageUIScene()
    {
        // An already loaded UI scene is unloaded only after frames are ready, and the load waits
        // for that unload to finish, so the reload does not duplicate it.
        if (IsUISceneActive())
        {
            yield return new WaitUntil(() => GameManager.areFramesReady);
            yield return SceneManager.UnloadSceneAsync(UI_SCENE);
        }

        SceneManager.LoadScene(Instance.UI_SCENE, LoadSceneMode.Additive);
    }

    public static void StageUpdateScene()
    {
        Instance.CheckIfUpdatingSceneLoaded();
        Instance.CheckIfLoadingSceneLoaded();
        SceneManager.LoadScene(Instance.UPDATE_SCENE, LoadSceneMode.Additive);
    }

    /// <summary>
    /// True clears any Update or Loading scene and loads a fresh Loading scene; false only removes
    /// the Loading scene.
    /// </summary>
    public static void StageLoadingScene(bool show)
    {
        if (show)
        {
            Instance.CheckIfUpdatingSceneLoaded();
            Instance.CheckIfLoadingSceneLoaded();
            SceneManager.LoadScene(Instance.LOADING_SCENE, LoadSceneMode.Additive);
        }
        else
        {
            Instance.CheckIfLoadingSceneLoaded();
        }
    }

    public IEnumerator CheckForMainSceneDoneLoading()
    {
        // prime the timeout watchdog
        StartCoroutine(ValidatingStagingTime());

        // poll every half second for up to maxWaitTime seconds
        const float pollInterval = 0.5f;
        const float maxWaitTime = 35f;
        var elapsed = 0f;

        // With half-second polls, the loop runs at most 70 times before reaching the 35-second
        // limit.
        while (!GameManager.areFramesReady && elapsed < maxWaitTime)
        {
            yield return new WaitForSeconds(pollInterval);
            elapsed += pollInterval;
        }

        if (!GameManager.areFramesReady)
        {
            // timed out waiting
            ShowErrorMessage.RefreshErrorLoadingJackpots();
            yield break;
        }

        // success!  tear down the loading scene
        StageLoadingScene(false);
    }

    public IEnumerator ValidatingStagingTime()
    {
        const int validatingSeconds = 15;
        yield return new WaitForSeconds(validatingSeconds);

        // Watchdog timeline: the check happens at 15 seconds, then up to 30 one-second waits
        // follow while frames are being staged. If frames arrive during that time, the attempt
        // counter resets.
        if (!GameManager.areFramesReady)
        {
            if (APIHandler.isAboutToStageFrames)
            {
                const float maxExtensionTime = 30f;
                var extensionElapsed = 0f;
                while (APIHandler.isAboutToStageFrames && extensionElapsed < maxExtensionTime && !GameManager.areFramesReady)
                {
                    yield return new WaitForSeconds(1f);
                    extensionElapsed += 1f;
                }

                if (GameManager.areFramesReady)
                {
                    loadingAttempt = 0;
                    yield break;
                }
            }

            // With maxStagingAttempts at 3, the first three timeouts stop the readiness check and
            // reset the game; the fourth shows the error instead.
            if (loadingAttempt < maxStagingAttempts)
            {
                loadingAttempt++;
                StopCoroutine(mainSceneLoadingCheck);
                GameManager.ResetGame();
            }
            else
            {
                ShowErrorMessage.RefreshErrorLoadingJackpots();
            }
        }
        else
        {
            loadingAttempt = 0;
        }
    }

    public void DeleteLocalDataFolders()
    {
        var logosDeleted = AssetManager.DeleteLogoFolder();
        var framesDeleted = AssetManager.DeleteFrameFolder();

        // The counters are reset only when both folders were deleted.
        if (logosDeleted && framesDeleted)
        {
            maxStagingAttempts = 3;
            loadingAttempt = 0;
        }
    }

    public void CheckIfLoadingSceneLoaded()
    {
        if (IsSceneLoaded(LOADING_SCENE))
        {
            SceneManager.UnloadSceneAsync(LOADING_SCENE);
        }
    }

    public bool IsGameLoading()
    {
        return IsSceneLoaded(LOADING_SCENE);
    }

    public void CheckIfUpdatingSceneLoaded()
    {
        if (IsSceneLoaded(UPDATE_SCENE))
        {
            SceneManager.UnloadSceneAsync(UPDATE_SCENE);
        }
    }

    public void ShowMouse(bool state)
    {
        Cursor.visible = state;
        // A visible cursor is unlocked; a hidden cursor is locked to the window centre.
        Cursor.lockState = state ? CursorLockMode.None : CursorLockMode.Locked;
    }
}
