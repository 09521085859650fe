/*
 * Keeps a single instance that sends research reports through an IReporter. Start registers the
 * first instance and destroys the GameObject of any later one. The reporter is created once the
 * environment reports ready, using the account database. When GALTENOR_RESEARCH_V1 is undefined,
 * calls to InitReporter and CloseReporter are removed as well, so no reporter is ever created.
 */
using UnityEngine;

using Galtenor.Engine;
using Galtenor.Engine.Reporting;
using Galtenor.Engine.CogTasks;

using Galtenor.Primitives;

namespace Galtenor.Tools
{
    public class ResearchReportingManager : MonoBehaviour
    {
        public bool loggingEnabled;

        private static ResearchReportingManager s_Instance = null;
        
        IReporter reporter;

        void Start()
        {
            if (s_Instance != null)
            {
                Debug.LogError("ResearchReportingManager is already instantiated");
                // Destroys the whole GameObject of the duplicate, not just this component.
                Destroy(gameObject);
                return;
            }
            s_Instance = this;
            InitReporter();
        }

        /// <summary>
        /// When GALTENOR_RESEARCH_V1 is not defined, calls to this method are removed at compile
        /// time, including the evaluation of their arguments.
        /// </summary>
        [System.Diagnostics.Conditional("GALTENOR_RESEARCH_V1")]
        public static void Report(int wave, 
                                CogTaskKind cogTask, ParamsVector difficultyParams,
                                double playedSeconds, int shotsFired, int shotsMissed,
                                string customData, 
                                int shieldsAtStart, int shieldsAtEnd,
                                int armorAtStart, int armorAtEnd)
        {
            // With no registered instance, reports are silently dropped.
            if (s_Instance == null)
                return;
            
            string data = Reporters.GenerateResearchReport(wave, cogTask, difficultyParams, playedSeconds, 
                                                           shotsFired, shotsMissed, 
                                                           customData, 
                                                           shieldsAtStart, shieldsAtEnd, armorAtStart, armorAtEnd);
            s_Instance.reporter.Report(data);
        }
        
        [System.Diagnostics.Conditional("GALTENOR_RESEARCH_V1")]
        void InitReporter()
        {
            // Creates the reporter right away when the environment is ready; otherwise it waits
            // for the Ready event.
            if (GaltenorEnvironment.Current.IsReady)
                OnEnvironmentReady();
            else
                GaltenorEnvironment.Current.Ready += OnEnvironmentReady;
        }

        void OnEnvironmentReady()
        {
            // Unsubscribes first, so a reporter is created only once per subscription.
            GaltenorEnvironment.Current.Ready -= OnEnvironmentReady;

            reporter = Reporters.CreateResearchReporter(loggingEnabled);
            reporter.Init(GaltenorEnvironment.Current.Account.Database);
        }

        [System.Diagnostics.Conditional("GALTENOR_RESEARCH_V1")]
        void CloseReporter()
        {
            reporter.Close();
            reporter = null;
        }

        void OnDestroy()
        {
            // Only the registered instance clears the singleton. Destroying a duplicate leaves the
            // first instance in place.
            if (!ReferenceEquals(this, s_Instance))
                return;

            s_Instance = null;
        }
    }
}
