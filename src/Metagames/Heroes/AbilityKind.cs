namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// Continuous abilities are timed buffs; OneShot ones take effect once through the delegate.
	/// </summary>
	public enum AbilityKind
	{
		Continuous,
		OneShot
	}
}
