/*
 * Shows a jackpot win. TriggerStartPrize finds the frame tagged "Frame" whose type matches the
 * static typeJackpot, gives it the blink material, copies that jackpot's value into GameManager,
 * plays the win sound and blinks the frame. TriggerEndPrize stops the sound and the blinking and
 * restores the frame. The static flags active and typeJackpot are read here but not set here, and
 * the matched frame stays in winningFrame until the next prize.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JackpotManager : MonoBehaviour
{
    public static JackpotManager Instance;

    /// <summary>
    /// True while the win sound may still be started; it turns false when the sound starts and back
    /// to true in TriggerEndPrize, so repeated start calls do not restart the sound.
    /// </summary>
    public static bool isPlaying = true;
    public Material blink;

    [SerializeField]
    private AudioSource winSong;

    [SerializeField]
    private VerticalLayoutGroup verticalLayout;

    public static string typeJackpot;
    public static bool active;
    private JackpotFrame winningFrame;
    private JackpotFrame currentFrame;

    private float time;
    private int waitTime;

    private bool canBlink = false;
    private Coroutine blinkCoroutine; // Coroutina para controlar el loop de parpadeo

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        Initialization();
    }

    public static void Initialization()
    {
        Instance.winningFrame = null;
    }

    void Start()
    {
        winningFrame = null;
    }


    #region Prize Timer
    public void TriggerStartPrize()
    {
        // Both the static active flag and GameManager.IsPrizeActive must be true, or the call does
        // nothing.
        if (active&& GameManager.IsPrizeActive)
        {
            // Layout groups skip inactive children, so the layout is switched off while the frame
            // blinks to keep the other frames from shifting.
            verticalLayout.enabled = false;
            waitTime = 30;

            SetBlinkingMaterial(typeJackpot);

            if (isPlaying)
            {
                isPlaying = false;
                winSong.Play();
            }

            // Blinking starts only when a frame is known; without one, the sound still plays.
            if (winningFrame != null)
            {
                winningFrame.TextNow();
                blinkCoroutine = StartCoroutine(BlinkLoop()); // Inicia el loop de forma controlada
            }
        }
    }

    public void TriggerEndPrize()
    {
        canBlink = false;
        waitTime = 0;
        winSong.Stop();
        isPlaying = true;

        //Cancelar el loop de parpadeo
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null; // Limpiar referencia
        }

        // This also stops any other coroutine started by this component.
        StopAllCoroutines();

        verticalLayout.enabled = true;

        // Restaurar visibilidad y material
        if (winningFrame != null)
        {
            // The blink may have left the frame hidden, so it is shown again before its material
            // is cleared.
            winningFrame.gameObject.SetActive(true);

            winningFrame.SetMaterial(null);
        }
    }

    #endregion



    #region Win
    public void SetBlinkingMaterial(string typeJackpot)
    {
        GameObject[] frames = GameObject.FindGameObjectsWithTag("Frame");

        foreach (GameObject frame in frames)
        {
            currentFrame = frame.GetComponent<JackpotFrame>();

            // The first frame whose type matches is used and the search stops; canBlink is set
            // only in that case.
            if (currentFrame.type == typeJackpot)
            {
                winningFrame = currentFrame;

                winningFrame.SetMaterial(blink);

                canBlink = true;
                break;
            }
        }

        // Without a matching key, jackpotPrizeValue keeps its previous value.
        if (GameManager.jackpotValues.ContainsKey(typeJackpot)){

            GameManager.jackpotPrizeValue = GameManager.GetJackpotValue(typeJackpot);
        }
    }

    private IEnumerator BlinkLoop()
    {
        while (canBlink)
        {
            winningFrame.gameObject.SetActive(true);
            // Half a second shown and half a second hidden gives one blink per second, until
            // canBlink turns false or the coroutine is stopped.
            yield return new WaitForSeconds(0.5f);
            winningFrame.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
        }
    }
    #endregion

}
