/*
 * Routes audio events to a controller that subclasses find through FindController, which Run calls
 * once and caches. Play events go to PlaySound or PlayMusic by the track's type. Stop events stop
 * the matching sound without raising its completion.
 */
using Galtenor.Engine.Events;

namespace Galtenor.Engine.Audio
{
    public abstract class BaseAudioExecutor : IAudioExecutor
    {
        protected abstract BaseAudioController FindController();

        private BaseAudioController Controller;

        public void Run()
        {
            Controller = FindController();
        }

        public void Pause()
        {
            if (Controller != null)
            {
                Controller.Pause();
            }
        }

        public void Resume()
        {
            if (Controller != null)
            {
                Controller.Resume();
            }
        }

        /// <summary>
        /// evt must be a BaseAudioEvent and Run must have found a controller; unlike Pause and
        /// Resume, this path does not check for null.
        /// </summary>
        public void OnEventReceived(Event evt)
        {
            BaseAudioEvent e = evt as BaseAudioEvent;
            switch (e.Type)
            {
                case AudioEventType.Play:
                    if (e.Track is SoundTrack)
                    {
                        Controller.PlaySound(e);
                    }
                    else if (e.Track is MusicTrack)
                    {
                        Controller.PlayMusic((MusicTrack)e.Track);
                    }
                    break;
                case AudioEventType.Stop:
                    Controller.StopSound(e, false);
                    break;
            }
        }

        public void Terminate() {}
        public void Close() {}
    }
}
