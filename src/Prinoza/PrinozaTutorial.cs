/*
 * Defines Prinoza tutorial events and their steps. Each event id maps through the static Steps
 * table to a TutorialStep, which GetStep looks up. The constructor hands the id with the optional
 * marker and hint to Init. Only the third greeting's step is marked Final.
 */
using Galtenor.Engine.Tutorials;
using Galtenor.Tutorial;
using System.Collections.Generic;
using Galtenor.Engine.Events;

namespace Galtenor.Prinoza
{
    public class PrinozaTutorial : BaseTutorialEvent
    {
        public const string Prinoza001Greeting = "Prinoza_001_Greeting";
        public const string Prinoza002Greeting = "Prinoza_002_Greeting";
        public const string Prinoza003Greeting = "Prinoza_003_Greeting";
        public const string Prinoza004Greeting = "Prinoza_004_Greeting";

        /// <summary>
        /// marker and hint are optional and are passed unchanged to Init.
        /// </summary>
        public PrinozaTutorial(EventSource source, string eventId, TutorialMarker? marker = null, TutorialHintContainer hint = null) : base(source, eventId)
        {
            Init(eventId, marker, hint);
        }

        /// <summary>
        /// Maps an event id to its step. Ids without an entry, such as Prinoza004Greeting, have no
        /// step.
        /// </summary>
        public static readonly Dictionary<string, TutorialStep> Steps = new Dictionary<string, TutorialStep>
        {
            {Prinoza001Greeting, new TutorialStep{TrackIndex = 0, EndType = TutorialStep.StepEndType.WaitAction}},
            {Prinoza002Greeting, new TutorialStep{TrackIndex = 1}},
            {Prinoza003Greeting, new TutorialStep{TrackIndex = 3, EndType = TutorialStep.StepEndType.WaitAction, Type = TutorialStep.StepType.Final}},
        };

        protected override TutorialStep GetStep(string eventId)
        {
            TutorialStep step;

            // The TryGetValue result is not needed, because step stays at its default when the id
            // is absent.
            Steps.TryGetValue(eventId, out step);

            return step;
        }
    }
}
