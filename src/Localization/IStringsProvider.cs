namespace Galtenor.Localization
{
	/// <summary>
	/// The localised text of a key.
	/// </summary>
	public interface IStringsProvider
	{
		string GetResource(string key);
	}
}
