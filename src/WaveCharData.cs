/*
 * Stores one character entry of a spawn wave: its ID, name and spawn amount.
 */
using System;

[Serializable]
public class WaveCharData
{
    public int charID;
    public string charName;
    public int amount;

    /// <summary>
    /// Leaves charName null and both numbers at zero.
    /// </summary>
    public WaveCharData() {}
    public WaveCharData(int pCharID, string pCharName, int pAmount)
    {
        charID      = pCharID;
        charName    = pCharName;
        amount      = pAmount;
    } //end Constructor
} //end WaveCharData
