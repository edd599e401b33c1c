/*
 * Downloads and caches the per-theme frame images and the banca logo, then clones the frame
 * template once per jackpot onto the tagged frames canvas. APIHandler starts the staging through
 * Initialization after its first terminal read. Files already on disk are reused, so the Delete
 * methods are what clear the caches. Every static member goes through the one instance kept in
 * Awake, which must have woken first; the text, logo and element members serve other scripts.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Downloads the frame images and the shop logo, stages one frame per jackpot, and holds the MAC and
/// version texts and the elements shown with the jackpot scene.
/// </summary>
public class AssetManager : MonoBehaviour
{
    private static AssetManager Instance;

    [SerializeField] private TextMeshProUGUI macAddressTMP;
    [SerializeField] private TextMeshProUGUI gameVersionTMP;
    [SerializeField] private GameObject frameTemplate;
    [SerializeField] private List<GameObject> jackpotElements = new List<GameObject>();

    private Sprite logo;
    /// <summary>
    /// The clones from the last staging, destroyed and cleared before each new one.
    /// </summary>
    private readonly List<GameObject> stagedFrames = new List<GameObject>();

    /// <summary>
    /// Cache folders under the persistent data path: frames are kept per theme, logos per banca id.
    /// </summary>
    private static string FramesFolder => Path.Combine(Application.persistentDataPath, "Frames");
    private static string LogosFolder => Path.Combine(Application.persistentDataPath, "Logos");

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public static void Initialization()
    {
        Instance.StartCoroutine(Instance.StageFrames());
    }

    private IEnumerator StageFrames()
    {
        if (APIHandler.terminal == null)
        {
            Debug.LogError("[AssetManager] The terminal is unknown: no frames to stage.");
            yield break;
        }

        // Stays false when the terminal is unknown, since that exit comes first.
        APIHandler.isAboutToStageFrames = true;
        var theme = TestsController.IsTestingGame() ? TestsController.GetTestingFramesTheme() : APIHandler.terminal.Frames;
        // Sorted by jackpotID, and textures are filled in the same order, so textures[i] belongs
        // to jackpots[i].
        var jackpots = GameManager.jackpotValues.Values.OrderBy(value => value.type.jackpotID).ToList();

        var textures = new List<Texture2D>();
        foreach (var jackpot in jackpots)
        {
            // Cache path Frames/<theme>/<type>, with the extension from PNG_FORMAT.
            var file = Path.Combine(FramesFolder, theme, jackpot.type.jackpotType + GameManager.PNG_FORMAT);
            yield return StartCoroutine(Download(Env.FRAMES_URL + theme + "/" + jackpot.type.jackpotType + GameManager.PNG_FORMAT, file));
            // Loaded even if the download failed; LoadTexture then gives a blank 2 by 2 texture,
            // which keeps the two lists aligned.
            textures.Add(LoadTexture(file));
        }

        var logoFile = Path.Combine(LogosFolder, APIHandler.terminal.id_banca + GameManager.PNG_FORMAT);
        yield return StartCoroutine(Download(Env.LOGOS_URL + APIHandler.terminal.id_banca + GameManager.PNG_FORMAT, logoFile));
        var logoTexture = LoadTexture(logoFile);
        // Pivot at the centre of the logo.
        logo = Sprite.Create(logoTexture, new Rect(0, 0, logoTexture.width, logoTexture.height), new Vector2(0.5f, 0.5f));

        // Earlier clones are removed first, so staging again does not add duplicates.
        DeleteStagedFrames();
        var canvas = GameObject.FindGameObjectWithTag(GameManager.FRAMES_CANVAS_TAG).transform;
        for (int index = 0; index < jackpots.Count; index++)
        {
            // The template is inactive, so each clone starts inactive and wakes only when it is
            // activated after its order and texture are set.
            var frameObject = Instantiate(frameTemplate, canvas);
            stagedFrames.Add(frameObject);

            var frame = frameObject.GetComponent<JackpotFrame>();
            frame.SetOrderTitle(jackpots[index].type.jackpotID);
            frame.SetTexture(textures[index]);
            frameObject.SetActive(true);
            // The frame reads its type and transforms once its order is set.
            yield return new WaitUntil(() => !string.IsNullOrEmpty(frame.type));
            // Placed by its index in the sorted order.
            frame.AdjustPosition(index);
        }

        // Set only after every frame has been placed.
        GameManager.areFramesReady = true;
        APIHandler.isAboutToStageFrames = false;
    }

    private IEnumerator Download(string url, string file)
    {
        // A file already on disk is never fetched again, even if the server's image has changed.
        if (File.Exists(file))
        {
            yield break;
        }

        // The downloading notice shows only when a file is actually fetched.
        ShowErrorMessage.RefreshDownloadingImages();
        using (var www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[AssetManager] Download of {url} failed: {www.error}");
                yield break;
            }

            // CreateDirectory makes any missing folders on the path and does nothing for those
            // that exist.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, www.downloadHandler.data);
        }
    }

    private static Texture2D LoadTexture(string file)
    {
        // LoadImage resizes the texture to the image; with no file it stays a blank 2 by 2.
        var texture = new Texture2D(2, 2);
        if (File.Exists(file))
        {
            texture.LoadImage(File.ReadAllBytes(file));
        }
        return texture;
    }

    public static void SetColorMacAndGameVersionColor(Color color)
    {
        Instance.macAddressTMP.color = color;
        Instance.gameVersionTMP.color = color;
    }

    public static void SetGameVersionTMP(string version)
    {
        Instance.gameVersionTMP.text = version;
    }

    public static void SetMacAddressTMP(string mac)
    {
        Instance.macAddressTMP.text = mac;
    }

    public static Sprite GetLogo()
    {
        return Instance.logo;
    }

    public static void ShowJackpotElements()
    {
        Instance.jackpotElements.ForEach(element => element.SetActive(true));
    }

    public static void HideJackpotElements()
    {
        Instance.jackpotElements.ForEach(element => element.SetActive(false));
    }

    public static bool DeleteLogoFolder()
    {
        return DeleteFolder(LogosFolder);
    }

    public static bool DeleteFrameFolder()
    {
        return DeleteFolder(FramesFolder);
    }

    private static bool DeleteFolder(string folder)
    {
        // Deletion is recursive; false means the folder did not exist.
        if (!Directory.Exists(folder))
        {
            return false;
        }

        Directory.Delete(folder, true);
        return true;
    }

    public static void DeleteStagedFrames()
    {
        // Destroy takes effect at the end of the frame, while the list is emptied at once.
        Instance.stagedFrames.ForEach(Destroy);
        Instance.stagedFrames.Clear();
    }
}
