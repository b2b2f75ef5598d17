using System;
using UnityEngine;

[Serializable]
public class LevelUpgradeData
{
    public int levelID;

    public ResourceType resource;

    public float baseCoinRate;
    public float baseCoinMax;

    public float[] upgradeCost;
    public float[] upgradeCoinRate;
    public float[] upgradeCoinMax;

    public float[] upgradeDelivery;
    public bool isLoaded;

    //Don't really need this defined, since the AssetBundle <T>GetAssetBundleData uses a non-defined class constructor.
    public LevelUpgradeData()
    {
        levelID = 0;
        baseCoinRate = 0;
        baseCoinMax = 0;
        upgradeCost = new float[0];
        upgradeCoinRate = new float[0];
        upgradeCoinMax = new float[0];
        upgradeDelivery = new float[0];
        isLoaded = false;
    } //end Constructor

} //end LevelUpgradeData
