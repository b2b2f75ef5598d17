using System;
using UnityEngine;

/// <summary>
/// Base data object that represents the modifier an upgrade can make to a specific stat
/// </summary>
[Serializable]
public class UpgradeData
{
    public string upgradeName;
    public string forCharacter;
    public UpgradeType type;
    public int rank;                // the rank that this upgrade represents - level
    public int softCashCost;
    public int hardCashCost;
    public int prepTime;            // amount of time - in seconds to deploy
    public int prepTimeInstantCost; // if player selects instant deployment, cost will be amount here
    public string effect;           // desc of effect the dragon will get
    //New
    public float health;
    public float shotPower;
    public float range;
    public float reloadSpeed;
    public float aoeDOTDuration;
    public float aoeRadius;
    public float blitz;
    //New
    public float dotPower;
    public float dotLength;
    public float dotInterval;
    public float aoePower;
    public float aoeDOTInterval;
    public float physicalDef;
    public float poisonDef;
    public float fireDef;
    public float iceDef;

    public string description;       // used to show up on lists, etc
    public bool isLoaded;

    public static int MAX_UPGRADE_RANK = 4;

    public UpgradeData()
    {
        ResetData();
    }

    public UpgradeData(string pCharacterName)
    {
        ResetData();
        forCharacter = pCharacterName;
    }

    public UpgradeData(int[] pUpgradeData)
    {
        health = pUpgradeData[0];
        shotPower = pUpgradeData[1];
        range = pUpgradeData[2];
        reloadSpeed = pUpgradeData[3];
        aoeDOTDuration = pUpgradeData[4];
        aoeRadius = pUpgradeData[5];
        blitz = pUpgradeData[6];
    }

    public int[] ConvertUpgradeData(UpgradeData pUpgradeData)
    {
        int[] intUpgrades = new int[7];
        intUpgrades[0] = (int)pUpgradeData.health;
        intUpgrades[1] = (int)pUpgradeData.shotPower;
        intUpgrades[2] = (int)pUpgradeData.range;
        intUpgrades[3] = (int)pUpgradeData.reloadSpeed;
        intUpgrades[4] = (int)pUpgradeData.aoeDOTDuration;
        intUpgrades[5] = (int)pUpgradeData.aoeRadius;
        intUpgrades[6] = (int)pUpgradeData.blitz;
        return intUpgrades;
    }

    public void ResetData()
    {
        type = UpgradeType.Health;
        upgradeName = string.Empty;
        rank = 0;
        softCashCost = 0;
        hardCashCost = 0;
        prepTime = 0;
        prepTimeInstantCost = 0;
        effect = string.Empty;
        health = 0;
        shotPower = 0;
        range = 0;
        reloadSpeed = 0;
        aoeDOTDuration = 0;
        aoeRadius = 0;
        blitz = 0;
        dotPower = 0;
        dotLength = 0;
        dotInterval = 0;
        aoePower = 0;
        aoeRadius = 0;
        aoeDOTInterval = 0;
        physicalDef = 0;
        poisonDef = 0;
        fireDef = 0;
        iceDef = 0;

        isLoaded = false;
        description = string.Empty;
    }
}
