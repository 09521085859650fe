namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// A level or wave banner.
	/// </summary>
	public interface IHeroesPanel
	{
		void ShowAnim();
		void HideAnim();
		float GetAnimDuration();
	}
}
