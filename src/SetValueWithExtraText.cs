using TMPro;
using UnityEngine;

namespace Jackpot.UI
{
    /// <summary>
    /// Writes the won jackpot value into its text, after the extra text (for example a currency sign).
    /// </summary>
    public class SetValueWithExtraText : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;
        [SerializeField] private string extraText = "$";

        public void SetValueToText()
        {
            text.text = extraText + GameManager.jackpotPrizeValue.ToString("n2");
        }
    }
}
