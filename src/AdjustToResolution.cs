/*
 * Moves and resizes the score panel and two message texts for a 1280 x 720 screen, while other
 * resolutions keep the scene layout.
 */
using System;
using UnityEngine;

public class AdjustToResolution : MonoBehaviour
{
    public RectTransform ScorePanel;
    public RectTransform textMessage;
    public RectTransform textMessage2;

    public void Start()
    {
        // Checked once in Start, so a later resolution change does not apply this layout.
        if (Screen.currentResolution.ToString().Contains("1280 x 720"))
        {
            ScorePanel.sizeDelta = new Vector2(1504.079f, 322.69f);
            ScorePanel.transform.localPosition = new Vector2(-5f, -121f);
            textMessage.transform.localPosition = new Vector2(-23.21001f, -394.9999f);
            textMessage2.transform.localPosition = new Vector2(-16f, -498f);
            return;
        }
    }
}
