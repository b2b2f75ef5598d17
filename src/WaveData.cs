using System;

/// <summary>One wave of a level: the characters it spawns (LevelDetails.waves).</summary>
[Serializable]
public class WaveData
{
	public WaveCharData[] waveCharacters;
}
