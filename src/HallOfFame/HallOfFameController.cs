/*
 * Runs the Hall of Fame scene. On Start it creates and runs the audio executor, makes itself the
 * quit button's audio provider, starts the music and registers for input. PlayAudio wraps an id in
 * a HallOfFameAudio event, and DispatchEvent forwards only audio events to the executor. A back
 * input loads through the quit button's LevelLoader.
 */
using UnityEngine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.UI;

namespace Galtenor.HallOfFame
{
    public class HallOfFameController : MonoBehaviour, IAudioProvider, IFilteredListener, IInputBackListener
    {
        [Header("References")]
        public AudioSpeaker speaker;
        public SimpleButton buttonQuit;
        
        private IAudioExecutor audioExecutor;

        void Start()
        {            
            // The executor has to exist before PlayAudio, since DispatchEvent calls into it.
            audioExecutor = new HallOfFameAudioExecutor();
            audioExecutor.Run();

            buttonQuit.SetAudioProvider(this);

            PlayAudio(HallOfFameAudio.Music);

            InputController.Instance.AddListener(this);
        }
        
        public void DispatchEvent(Galtenor.Engine.Events.Event evt)
        {
            if(evt is AudioEvent)
            {
                audioExecutor.OnEventReceived(evt);
            }
        }

        public void PlayAudio(string id)
        {
            PlayAudio(id, speaker);
        }

        public void PlayAudio(string id, AudioSpeaker speaker)
        {
            DispatchEvent(new HallOfFameAudio(EventSource.HallOfFame, id, speaker));
        }

        public void OnBackClick()
        {
            // Requires a LevelLoader component on the quit button's object.
            buttonQuit.GetComponent<LevelLoader>().Load();
        }
    }
}
