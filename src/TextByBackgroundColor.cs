/*
 * Sets the text to black once, in Start, when the object's scene is named invierno, zeus or
 * ruleta; in any other scene the text keeps its existing color.
 */
using TMPro;
using UnityEngine;

public class TextByBackgroundColor : MonoBehaviour
{
    TextMeshProUGUI text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        SetTextColor(gameObject.scene.name);
    }

    void SetTextColor(string themeName)
    {
        if(themeName.Equals("invierno") || themeName.Equals("zeus") || themeName.Equals("ruleta"))
        {
            if (ColorUtility.TryParseHtmlString("#000000", out var chosenColor)) 
            {
                text.color = chosenColor;
            }
        }
    }
}
