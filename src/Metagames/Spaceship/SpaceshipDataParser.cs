/*
 * Plugs SpaceshipData into BaseDataParser, with -1 as the default last wave reached and plain
 * accessors that read and write it on Data.
 */
using Galtenor.Engine;

namespace Galtenor.Metagames.Spaceship
{
public class SpaceshipDataParser : BaseDataParser<SpaceshipData>
{
	protected override SpaceshipData GetDefaultData()
	{
		return new SpaceshipData { LastWaveReached = -1 };
	}

	public void SetLastWaveReached(int waveNumber)
	{
		Data.LastWaveReached = waveNumber;
	}

	public int GetLastWaveReached()
	{
		return Data.LastWaveReached;
	}
}
}
