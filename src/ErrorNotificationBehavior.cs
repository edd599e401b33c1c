/*
 * Slides a notification panel between two anchor positions according to the static
 * showNotification flag, which is checked every ten seconds after a five-second delay. While the
 * flag is set, the panel slides into view and a GET request goes out. A successful response picks
 * the no-connection-to-server text and any other status picks the no-internet text, which the
 * callback writes into the label. Once the flag clears, the panel slides back to the hidden
 * anchor.
 */
using System;
using System.Collections;
using CI.HttpClient;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ErrorNotificationBehavior : MonoBehaviour
{
    public static bool showNotification;
    public TextMeshProUGUI textMessage;
    public static string message;

    public RectTransform hidePosition;
    public RectTransform showPosition;

    private void Start()
    {
        InvokeRepeating(nameof(CheckInternet), 5f, 10f);
    }

    private void CheckInternet()
    {
        if (showNotification)
        {
            // Exact position equality means a slide starts only from rest at an anchor, so a panel
            // in mid-tween is left alone.
            if (transform.position == hidePosition.position)
                StartCoroutine(MoveNotification(true));

            var httpClient = new HttpClient();
            const string url = "http://google.com";

            httpClient.Get(new Uri(url), HttpCompletionOption.AllResponseContent, r =>
            {
                if (r.IsSuccessStatusCode)
                    message = LocalizationController.Instance.GetNoConnectionToServer();
                else
                    message = LocalizationController.Instance.GetNoInternetConnection();

                textMessage.text = message;
            });
        }
        else
        {
            if (transform.position == showPosition.position)
                StartCoroutine(MoveNotification(false));
        }
    }

    private IEnumerator MoveNotification(bool show)
    {
        if (show)
        {
            if (transform.position == hidePosition.position)
                transform.DOMove(showPosition.position, 1f);
        }
        else
        {
            if (transform.position == showPosition.position)
                transform.DOMove(hidePosition.position, 1f);
        }

        yield return null;
    }
}
