namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// An info panel that follows a hero.
	/// </summary>
	public interface IHeroInfo
	{
		void Attach(string heroName, string statsFormat, HeroesHero hero, float scaleDistanceFactor);
		void Detach();
		void UpdateStats();
	}
}
