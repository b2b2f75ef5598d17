using System;

[Serializable]
public class PetData : BaseEquipmentData
{
    public ElementType elementType;
    public PetAbility abilityType;
    public float abilityRange;

    public PetData()
    {
    } //end Constructor

    //Ex: 20% = .2f    25%= .25f
    public int AttackSpeedBonusPercentage { get { return (int)(attackSpeedBonus * 100); } }

    public void Initialize()
    {
        
    } //end Initialize

    public void Start()
    {
        
    } //end Start

    public void Update()
    {
        
    } //end Update
} //end PetData
