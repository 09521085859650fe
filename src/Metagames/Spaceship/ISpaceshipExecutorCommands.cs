/*
 * Groups the calls a scene controller needs: data and tutorial-state lookups, audio and tutorial
 * display, starting and terminating cognitive tasks, pausing, fact values, ship selection, score
 * and victory.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// Commands the scene's SpaceshipController gives the metagame executor.
    /// </summary>
    public interface ISpaceshipExecutorCommands
    {
        SpaceshipDataParser GetDataParser();
        TutorialState GetTutorialState(CogTaskKind taskKind);
        void PlayAudio(AudioEvent e);
        void ShowTutorial(TutorialEvent e);
        void RunCogTask(CogTaskKind kind);
        void TerminateCogTask(bool shouldAccountResults);
        void SelfPause();
        void SelfResume();
        void SetSingleFactValue(string factId, string value);
        void ShipSelected(EnemyId id);
        void UpdateScore(int score);
        void Victory();
    }
}
