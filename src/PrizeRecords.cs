/*
 * Serializable holder for a list of TextMeshProUGUI components; the constructor leaves the list
 * unset.
 */
using System;
using System.Collections.Generic;
using TMPro;

[Serializable]
public class PrizeRecords
{
    public List<TextMeshProUGUI> listTextValues;
    
    public PrizeRecords() { }
}
