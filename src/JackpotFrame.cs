/*
 * Displays one jackpot's title and animated value. Awake waits until SetOrderTitle supplies a
 * position, then derives the jackpot type and title from GameManager tables. Update then polls
 * GameManager for the type's current value each frame and counts the displayed number toward it.
 * Titles follow localization refreshes while the object is enabled, and AdjustPosition lays the
 * frame out for the active background scene.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JackpotFrame : MonoBehaviour
{
    public TMP_Text textTitle;
    public TMP_Text textValue;
    public RawImage rawImage;
    public string type; // For "super", "local", "mini", "banking"
    /// <summary>
    /// -1 means not yet set. Valid values index jackpotTitles as orderTitle - 1, so order 1 reads
    /// slot 0.
    /// </summary>
    public int orderTitle = -1;
    public float nextValue;

    /// <summary>
    /// Only the first count-up uses 0.5 s; once it completes, Update raises this to 180 s for all
    /// later changes.
    /// </summary>
    private float animationDuration = 0.5f; // Duration of the animation in seconds
    private double jackpotValueNow;
    private double jackpotValueOld;
    private double animatedValue;
    private float timer;
    private bool valueChanged;
    private RectTransform rawImageTransform;
    private RectTransform rectTransform;

    void Awake()
    {
        StartCoroutine(WaitForOrderSet());
    }

    void OnEnable()
    {
        LocalizationController.OnRefreshLocalizedText += RefreshTexts;
    }

    void OnDisable()
    {
        LocalizationController.OnRefreshLocalizedText -= RefreshTexts;
    }

    public void SetOrderTitle(int value)
    {
        orderTitle = value;
    }

    public IEnumerator WaitForOrderSet()
    {
        yield return new WaitUntil(() => orderTitle != -1);
        type = GameManager.IdToType[orderTitle].jackpotType;
        textTitle.text = GameManager.jackpotTitles[orderTitle - 1];
        // The cached transforms are assigned only here, so AdjustPosition must not run before the
        // order is set and this coroutine resumes.
        rectTransform = GetComponent<RectTransform>();
        rawImageTransform = rawImage.GetComponent<RectTransform>();
        RefreshTexts();
    }

    public void RefreshTexts()
    {
        if (orderTitle == -1)
        {
            return;
        }
        // Rewrites all four shared title slots from the current language on each refresh, so every
        // frame instance refreshes the whole table before reading its own entry.
        GameManager.jackpotTitles[0] = LocalizationController.Instance.GetSuperJackpot(); // SUPER JACKPOT
        GameManager.jackpotTitles[1] = LocalizationController.Instance.GetLocalJackpot(); // LOCAL JACKPOT
        GameManager.jackpotTitles[2] = LocalizationController.Instance.GetMiniJackpot(); // MINI JACKPOT
        GameManager.jackpotTitles[3] = LocalizationController.Instance.GetBankingJackpot(); // JUEGO PLATA

        textTitle.text = GameManager.jackpotTitles[orderTitle - 1];
    }

    public void SetJackpotText(double value)
    {
        // Restarts the animation only for a new value; a zero value restarts it on every call, and
        // Update makes that call every frame.
        if (jackpotValueNow != value || value == 0)
        {
            jackpotValueNow = value;
            LerpChange();
        }
    }

    private void LerpChange()
    {
        timer = 0;
        valueChanged = true;
        // Starting from the number currently shown lets a change that arrives mid-animation
        // continue without a jump.
        jackpotValueOld = animatedValue;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing is shown until GameManager holds a value for this frame's type.
        if (!GameManager.jackpotValues.ContainsKey(type))
        {
            return;
        }
        
        nextValue = GameManager.GetJackpotValue(type);
        SetJackpotText(nextValue);
        
        if (valueChanged)
        {
            if (timer < 1)
            {
                // Linear interpolation over animationDuration: going from 100 to 200 with the 0.5
                // s duration, a 0.125 s frame moves timer to 0.25 and shows 125.00.
                timer += Time.deltaTime / animationDuration;
                animatedValue = jackpotValueOld + (jackpotValueNow - jackpotValueOld) * timer;
                // n2 adds group separators and two decimals, so 1234.5 becomes 1,234.50 under an
                // English culture.
                textValue.text = animatedValue.ToString("n2");
            }
            else
            {
                // Snaps to the exact target so that no rounding from the last step stays on
                // screen.
                valueChanged = false;
                animatedValue = jackpotValueNow;
                jackpotValueOld = jackpotValueNow;
                textValue.text = jackpotValueOld.ToString("n2");
                animationDuration = 180f; // Change animation duration after first animation
            }
        }
    }

    public void TextNow()
    {
        // Shows the latest polled value at once; if an animation is still running, the next Update
        // overwrites it.
        textValue.text = nextValue.ToString("n2");
    }

    public void SetFontTitle(TMP_FontAsset font)
    {
        textTitle.font = font;
    }

    public void SetFontValue(TMP_FontAsset font)
    {
        textValue.font = font;
    }

    public void SetTexture(Texture texture)
    {
        rawImage.texture = texture;
    }

    public Texture GetTexture()
    {
        return rawImage.texture;
    }

    public void SetMaterial(Material material)
    {
        rawImage.material = material;
    }

    public void AdjustPosition(int position)
    {
        // Oeste and ruleta scenes have their own layouts, and any other scene uses the default
        // one.
        if (BackgroundManager.IsCurrentScene("oeste"))
        {
            AdjustPositionFrameOeste(position);
            return;
        }

        if(BackgroundManager.IsCurrentScene("ruleta"))
        {
            AdjustPositionRuleta(position);
            return;
        }

        AdjustPositionFrames(position);
    }
    
    private void AdjustPositionFrames(int position)
    {
        // Positions 0 to 2 are top, middle and bottom, and any other value leaves the frame where
        // it is.
        switch (position)
        {
            case 0: // Top
                rectTransform.anchoredPosition = new Vector3(960f, -481f, 0f);
                break;
            case 1: // Mid
                rectTransform.anchoredPosition = new Vector3(960f, -753, 0f);
                break;
            case 2: // Bottom
                rectTransform.anchoredPosition = new Vector3(960f, -962f, 0f);
                break;
            default:
                break;
        }
    }

    private void AdjustPositionFrameOeste(int position)
    {
        AdjustSizeOeste();
        switch (position)
        {
            case 0: // Top
                rectTransform.anchoredPosition = new Vector3(998.6605f, -494.4363f, 0f);
                break;
            case 1: // Mid
                rectTransform.anchoredPosition = new Vector3(960, -777, 0f);
                break;
            case 2: // Bottom
                rectTransform.anchoredPosition = new Vector3(956f, -982f, 0f);
                break;
            default:
                break;
        }
    }

    private void AdjustSizeOeste()
    {
        // Only these three types are resized, and the Vector3 assigned to sizeDelta drops its z
        // component.
        switch(type)
        {
            case "super-jackpot":
                rectTransform.sizeDelta = new Vector3(1855.973f, 321.7635f, 0f);
                rawImageTransform.sizeDelta = new Vector2(1573.049f, 266.5018f);
                break;
            case "jackpot-banca":
                textValue.rectTransform.sizeDelta = new Vector2(765.3851f, 168.7579f);
                break;
            case "mini-jackpot":
                textValue.rectTransform.sizeDelta = new Vector2(500.5637f, 127.0034f);
                break;
        }
    }

    private void AdjustPositionRuleta(int position)
    {
        // Hides the title for every position, including unhandled ones.
        textTitle.gameObject.SetActive(false);
        switch (position)
        {
            case 0: // Top
                rectTransform.anchoredPosition = new Vector3(960f, -275f, 0f);
                textValue.transform.localPosition = new Vector2(273.1034f, -22.6946f);
                textValue.rectTransform.sizeDelta = new Vector2(946.6378f, 194.559f);
                break;
            case 1: // Mid
                rectTransform.anchoredPosition = new Vector3(1223, -636, 0f);
                textValue.transform.localPosition = new Vector2(199.8594f, -8.980993f);
                textValue.rectTransform.sizeDelta = new Vector2(684.5529f, 168.5365f);
                break;
            case 2: // Bottom
                rectTransform.anchoredPosition = new Vector3(1405f, -919f, 0f);
                textValue.transform.localPosition = new Vector2(147f, 2.5518f);
                textValue.rectTransform.sizeDelta = new Vector2(491.825f, 133.3236f);
                break;
            default:
                break;
        }
    }
}
