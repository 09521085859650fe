namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// The value indexes the path highlighter's materials; Neutral is the default of a new cell.
	/// </summary>
	public enum PathCellOwner
	{
		Neutral = 0,
		Player = 1,
		Enemy = 2
	}
}
