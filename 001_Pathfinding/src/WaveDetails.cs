using System.Collections.Generic;

// One wave of a level, read from the level's wave list by Level.LoadWaveDetails.
// waveCountdown counts down in place while the wave waits to start.
public class WaveDetails
{
	public int waveNumber;
	public float waveCountdown;				// seconds before the wave starts spawning
	public float waveSpawnTime;				// seconds between two spawns of the wave
	public int waveDifficulty;				// index into Level.waveDifficulty icons
	public List<WaveAgents> waveAgents;
}

// One spawner's share of a wave: the agent types it sends, in order.
public class WaveAgents
{
	public int spawner;						// index into Level.spawnLocations
	public int[] agents;					// indices into Level.units_Agents
}
