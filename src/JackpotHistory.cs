/*
 * Shows a panel of recent jackpot wins every ten minutes. Start parks the panel at hidePosition
 * and schedules CheckShowNotification. ShowHistory fetches the wins through APIHandler, fills the
 * rows, blinks a highlight, plays a sound, and keeps the panel shown for fifteen seconds before
 * sliding it back. isVisible turns true as the panel starts moving in and false only when the
 * slide-out finishes; ImageNotification polls it through IsVisible. waitingForNotification keeps
 * to one show at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;
using UnityEngine.Animations;

public class JackpotHistory : MonoBehaviour
{
    public Image logo;

    public List<PrizeRecords> historyPrizes = new List<PrizeRecords>();
    public static int historyListLength = 0;

    private AudioSource audioPrize;
    public GameObject prizeBlinking;
    public RectTransform showPosition;
    public RectTransform hidePosition;

    bool waitingForNotification;
    bool isVisible;

    private void Start()
    {
        audioPrize = GetComponent<AudioSource>();
        transform.position = hidePosition.position;
        float interval = 600f; // 10 minutes in seconds
        InvokeRepeating(nameof(CheckShowNotification), interval, interval);
        // In a test build, this registers the panel with the tests controller.
        FOR_TESTING_ONLY_SetHistoryForTestingController();
    }

    private void OnEnable()
    {
        UpdateLogo();
    }

    void UpdateLogo()
    {
        if (logo != null)
            logo.sprite = AssetManager.GetLogo();
        else
            Debug.LogError("LOGO is null");
    }

    public void FOR_TESTING_ONLY_SetHistoryForTestingController()
    {
        if (!TestsController.IsTestingGame())
        {
            //not used in PRODUCTION
            return;
        }

        var testController = GameObject.FindGameObjectWithTag(GameManager.TESTING_CONTROLLER_TAG);
        if (testController.TryGetComponent<TestsController>(out var ts))
        {
            ts.SetJackpotHistory(this);
        }
    }

    public void CheckShowNotification()
    {
        StartCoroutine(ShowHistory());
    }

    public IEnumerator ShowHistory()
    {
        if (!waitingForNotification)
        {
            // Set before the first wait, so that a call while this one waits for wins adds no second
            // show.
            waitingForNotification = true;
            UpdateLogo();

            yield return StartCoroutine(WriteHistoryRecords());
            StartCoroutine(Blinking(25));
            audioPrize.Play();
            // True is passed here and false below, so the same flag drives both the slide
            // direction and the visibility state.
            MoveNotification(waitingForNotification);
            yield return new WaitForSeconds(15f);
            waitingForNotification = false;
            MoveNotification(waitingForNotification);
        }
        else
        {
            // Such a call still fetches the wins, which the waiting show needs.
            yield return StartCoroutine(APIHandler.Instance.UpdateHistoryAddresses());
        }
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public void MoveNotification(bool show)
    {
        if (show)
        {
            isVisible = show;
            transform.DOMove(showPosition.position, 1.5f);
        }
        else
        {
            // isVisible clears only after the slide-out completes, so the panel still counts as
            // visible while it is leaving.
            transform.DOMove(hidePosition.position, 1.5f).OnComplete(() => { isVisible = show; });
        }
    }

    /// <summary>
    /// Takes the date as the text before the 'T' and the time as the text between the 'T' and the
    /// first '.', which drops the fraction. It then reformats the result as month/day/year with a
    /// 12-hour clock and an upper-case AM/PM.
    /// </summary>
    public string FormatHistoryDateTime(string rawDate)
    {
        int indexOfTime = rawDate.IndexOf("T");
        int indexOfMilliseconds = rawDate.IndexOf(".");
        string dateString = rawDate.Substring(0, indexOfTime);
        string hourString = rawDate.Substring(indexOfTime + 1, indexOfMilliseconds - indexOfTime - 1);

        return System.DateTime.Parse(dateString + " " + hourString).ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture).ToUpper();
    }

    public IEnumerator WriteHistoryRecords()
    {
        yield return StartCoroutine(APIHandler.Instance.UpdateHistoryAddresses());
        // Holds the coroutine until the wins list exists and contains at least one entry.
        yield return new WaitUntil(() => APIHandler.wins != null && APIHandler.wins.Count > 0);

        int rows = APIHandler.wins.Count;
        // Writes one row per win, in the order machine position, payment time, name, address and
        // amount; each win fills the historyPrizes row at the same index.
        for (int i = 0; i < rows; i++)
        {
            historyPrizes[i].listTextValues[0].text = APIHandler.wins[i].PosicionMaquina.ToString();
            historyPrizes[i].listTextValues[1].text = FormatHistoryDateTime(APIHandler.wins[i].FechaPago);
            historyPrizes[i].listTextValues[2].text = APIHandler.wins[i].Nombre;
            historyPrizes[i].listTextValues[3].text = APIHandler.wins[i].direccion;
            historyPrizes[i].listTextValues[4].text = "$" + APIHandler.wins[i].ImporteJackpot.ToString();
        }
    }

    public IEnumerator Blinking(int times)
    {
        yield return new WaitForSeconds(1f);
        // Example: 25 gives 25 on-off cycles of one second each after a one-second delay, about 26
        // s in all, and leaves the highlight on at the end.
        while (times > 0)
        {
            prizeBlinking.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            prizeBlinking.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            times--;
        }

        prizeBlinking.SetActive(true);
    }
}
