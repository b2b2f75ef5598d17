public class DefenceBoostData
{
	public ElementType element;
	public float boostValue;			//Used for the linear defence
	public float boostTime;				//The point in time when the boost started
	
	public DefenceBoostData()
	{
		element = ElementType.Physical;
		boostValue = 0.0f;
		boostTime = 0.0f;
	}
	
	///Start new
	public DefenceBoostData(ElementType pElement, float pBoostValue)
	{
		element = pElement;
		boostValue = pBoostValue;
		boostTime= 0.0f;
	}
}
