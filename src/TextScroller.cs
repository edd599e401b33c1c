/*
 * Shows a looping text banner that scrolls across a canvas, tinted by a named background color.
 * Awake registers the singleton and asks APIHandler for a message for this machine, first after 5
 * seconds and then every 10 seconds. StartScrollTextMessage sets the text, width and color, then
 * builds a DOTween that slides the text from off the right edge to off the left edge forever.
 * CancelScrollTextMessage kills that tween, destroys the listed objects and hides the banner.
 * Start must run before any message is shown, because it fills the color table and caches the
 * message transform.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextScroller : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if there are several instances, the last one to wake is the one kept.
    /// </summary>
    public static TextScroller Instance;

    public Image scrollingMessageBackground;

    [SerializeField]
    private TextMeshProUGUI message;

    public RectTransform canvas;

    private RectTransform messageTransform;

    private Vector3 finalScrollPosition;
    private Vector3 initialPosition;

    private float canvasWidth;
    private float scrollingTime;
    private float initialPositionScroll;


    public bool scrolling;

    [SerializeField]
    private RectTransform container;
    [SerializeField]
    private RectTransform startPoint;
    [SerializeField]
    private RectTransform hidePoint;

    private float time;

    
    /// <summary>
    /// Maps theme names to banner tints. Four keys share the same tint, and only the keys added in
    /// Start can be looked up.
    /// </summary>
    private Dictionary<string, Color32> scrollerBackgroundColors = new Dictionary<string, Color32>();

    [SerializeField]
    private List<Transform> messagesList = new List<Transform>();

    private Tween scrollingAnim;

    private void Awake() {
        Instance = this;
        // The call is by method name as a string, so renaming InitializeMessage stops the polling
        // without a compile error.
        InvokeRepeating("InitializeMessage", 5, 10);
    }

    public void InitializeMessage() {
        APIHandler.Instance.GetMessage(MacController.GetMacAddress());
    }

    void Start()
    {
        scrollerBackgroundColors.Add("deporte", new Color32(197, 143, 45, 183));
        scrollerBackgroundColors.Add("desierto", new Color32(244, 229, 76, 183));
        scrollerBackgroundColors.Add("invierno", new Color32(26, 153, 126, 183));
        scrollerBackgroundColors.Add("vegas", new Color32(185, 6, 198, 183));
        scrollerBackgroundColors.Add("default", new Color32(66, 131, 160, 157));
        scrollerBackgroundColors.Add("oeste", new Color32(66, 131, 160, 157));
        scrollerBackgroundColors.Add("zeus", new Color32(66, 131, 160, 157));
        scrollerBackgroundColors.Add("ruleta", new Color32(66, 131, 160, 157));

        messageTransform = message.GetComponent<RectTransform>();
        canvasWidth = canvas.sizeDelta.x;
    }

    public void StartScrollTextMessage(string message, string backgroundName) {
        scrolling = true;
        scrollingMessageBackground.enabled = this.message.enabled = true;
        // The indexer throws KeyNotFoundException for any name not added in Start, such as a
        // misspelled one, and this happens before the text is set.
        scrollingMessageBackground.color = scrollerBackgroundColors[backgroundName];
        this.message.text = message;
        this.message.gameObject.SetActive(true);
        // Sizes the rect to the text's preferred width so that rect.width, read later by the tween
        // setup, matches this message.
        messageTransform.sizeDelta = new Vector3(this.message.preferredWidth, messageTransform.sizeDelta.y); 
        initialPositionScroll = (canvas.sizeDelta.x + messageTransform.sizeDelta.x);
        
        messageTransform.localPosition = Vector3.zero;

        initialPosition = container.localPosition;

        scrollingTime = (initialPositionScroll / canvasWidth) * 15;

        // Built once the new text and width are set, so the tween's distance uses this message's size.
        StartScrollingMessageAnim();
    }

    public void CancelScrollTextMessage() {
        // Only the message reference is checked. The other serialized references are assumed to be
        // assigned.
        if (this.message != null) {
            scrolling = false;
            StopScrollingMessageAnim();

            // Each listed object is destroyed, then the list is cleared so it keeps no references
            // to destroyed objects.
            foreach (Transform text in messagesList) {
                Destroy(text.gameObject);
            }

            messagesList.Clear();

            this.message.transform.position = startPoint.position;
            this.message.transform.rotation = startPoint.rotation;

            scrollingMessageBackground.enabled = this.message.enabled = false;
            container.localPosition = startPoint.localPosition;
            CancelInvoke("ScrollTextMessage");
        }
    }

    void StartScrollingMessageAnim() {
        message.gameObject.SetActive(true);
        RectTransform messageTransform = message.rectTransform;
        // Forces layout so that rect.width reflects the width set in StartScrollTextMessage before
        // the distances are computed.
        Canvas.ForceUpdateCanvases();

        ///Obtengo el ancho del mensaje el ancho del canvas
        var messageWidth = messageTransform.rect.width;
        var canvasSize = canvas.rect.width;

        ///Coloco la posición inicial al final del canvas
        var from = canvasSize / 2 + messageWidth;
        // For example, with a canvas 1920 wide and a message 600 wide, the text travels from 1560
        // to -1560. That is 3120 units, and the time below gives (1920 + 1200) / 400 = 7.8
        // seconds.
        var to = -canvasSize / 2 - messageWidth;

        messageTransform.anchoredPosition = new Vector2(from, messageTransform.anchoredPosition.y);

        ///Determino la velocidad del mensaje en unidades por segundo
        float speed = 400;

        ///Determino el tiempo que debe tomar calculando la distancia a recorrer y la velociadad (px/s)
        float time = (canvas.rect.width + (this.message.rectTransform.rect.width * 2)) / speed;

        ///Crea el Tween
        this.scrollingAnim?.Kill();
        // Linear easing keeps the speed constant. Loops of -1 repeat forever, and Restart jumps
        // back to the right edge on each cycle.
        scrollingAnim = messageTransform.DOAnchorPosX(to, time).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
    }

    void StopScrollingMessageAnim() {
        this.scrollingAnim?.Kill();
        scrollingAnim = null;
        // Hides the message object, which StartScrollingMessageAnim turns back on.
        message.gameObject.SetActive(false);
    }
}
