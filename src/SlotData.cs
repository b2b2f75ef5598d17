using System.Collections.Generic;

/// <summary>One slot machine: its bet and the rewards it can pay (SlotMachineData CSV).</summary>
public class SlotData
{
	public int betAmount;
	public List<SlotReward> rewards = new List<SlotReward>();
}
