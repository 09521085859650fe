/*
 * Carries one value, the last wave number reached, as a settable property.
 */
namespace Galtenor.Metagames.Spaceship
{
public class SpaceshipData
{
	public int LastWaveReached { get; set; }
}
}
