/*
 * Periodically fetches an advertising image for this terminal and slides it on screen for ten
 * seconds. Start hides the panel and schedules ActivateImage after 300 s and then every 320 s.
 * GetImage requests a JSON ImageAd, and a non-empty image link is passed to LoadImagePrize. That
 * coroutine skips the show while a prize or error notification is active, waits until the jackpot
 * history is hidden, downloads the texture, and moves the panel from hidePoint to showPoint and
 * back.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ImageNotification : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to whichever instance wakes last; there is no duplicate check.
    /// </summary>
    public static ImageNotification Instance;

    [SerializeField] RectTransform notificationPrize;
    [SerializeField] RawImage rawImage;
    [SerializeField] RectTransform showPoint;
    [SerializeField] RectTransform hidePoint;

    [SerializeField]
    private JackpotHistory history;

    private string imageURL;
    private Texture2D texture;
    private int maxRetries = 3;
    private int currentRetries = 0;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        imageURL = Env.IMAGE_URL;
        notificationPrize.position = hidePoint.position;
        notificationPrize.gameObject.SetActive(false);
        InvokeRepeating(nameof(ActivateImage), 300f, 320f);
    }

    void ActivateImage()
    {
        // Resets the retry count so that each scheduled display gets its own maxRetries attempts.
        currentRetries = 0;
        StartCoroutine(GetImage());
    }

    IEnumerator LoadImagePrize(string imageLink)
    {
        if (!GameManager.IsPrizeActive && !ErrorNotificationBehavior.showNotification)
        {
            yield return StartCoroutine(WaitForHistoryToBeInvisible());

            using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(imageLink))
            {
                yield return uwr.SendWebRequest();
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    notificationPrize.gameObject.SetActive(true);
                    texture = DownloadHandlerTexture.GetContent(uwr);
                    rawImage.texture = texture;
                    notificationPrize.DOMove(showPoint.position, 1f);

                    yield return new WaitForSeconds(10f);
                    notificationPrize.DOMove(hidePoint.position, 1f).OnComplete(() =>
                    {
                        notificationPrize.gameObject.SetActive(false);
                        // Each display downloads a new texture, so this one is destroyed.
                        Destroy(texture);
                        texture = null;
                    });
                }
                else if (currentRetries < maxRetries)
                {
                    // A failed download is tried again 2 s later, up to maxRetries times a display.
                    currentRetries++;
                    yield return new WaitForSeconds(2f);
                    // The retry runs as a fresh coroutine, which checks the prize and error flags
                    // and waits for the history panel again.
                    StartCoroutine(LoadImagePrize(imageLink));
                }
            }
        }
    }

    private IEnumerator GetImage()
    {
        // The terminal id is appended directly to the base URL to form the request.
        string getImageAPI = imageURL + APIHandler.terminalId.ToString();

        using (UnityWebRequest www = UnityWebRequest.Get(getImageAPI))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                ImageAd imageAd = JsonUtility.FromJson<ImageAd>(www.downloadHandler.text);

                // An empty link means there is nothing to show, so no download starts.
                if (imageAd.ImagenAnuncio != "")
                {
                    StartCoroutine(LoadImagePrize(imageAd.ImagenAnuncio));
                }
            }
        }

        yield return null;
    }

    private IEnumerator WaitForHistoryToBeInvisible()
    {
        while (history.IsVisible())
        {
            yield return null;
        }
    }
}
