using System;

[Serializable]
public class MapEditorObjectData : BaseAssetBundleData
{
    public int id;
    public int upgradeLevel;
    public string internalName;
    public string displayName;
    public string description;
    public MapEditorObjectType equipType;
    public int softCashCost;
    public int hardCashCost;
    public int woodCost;
    public int ironCost;
    public int elixirCost;
    public int prepTime;
    public int instantPrepCost;
    public int sellValue;
    public int hp;
    public int damage;
    public bool isHidden;

    public bool isLoaded = false;

    //Don't really need this defined, since the AssetBundle <T>GetAssetBundleData uses a non-defined class constructor.
    public MapEditorObjectData()
    {
    } //end Constructor
} //end MapEditorObjectData
