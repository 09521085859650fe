/*
 * Extends the automatic user login by launching the metagame selected in kind once the environment
 * exists, unless kind is Unknown or a metagame is already executing.
 */
using Galtenor.Engine;
using Galtenor.Engine.Metagames;
using UnityEngine;

namespace Galtenor.Tools
{
    public class AutoMetagameStarter: AutoUserLogger
    {
        public MetagameKind kind;

        protected override void Awake()
        {
            // The base Awake must run first, because GaltenorEnvironment.Current is read right
            // after it.
            base.Awake();
            if (kind != MetagameKind.Unknown)
            {
                var env = GaltenorEnvironment.Current;

                var mm = env.MetagamesManager.GetCurrentExecutionManager();
                if (mm == null)
                {
                    Launch(env, kind);
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how the metagame is started.
        /// </summary>
        protected virtual void Launch(GaltenorEnvironment env, MetagameKind kind)
        {
            env.MetagamesManager.Launch(kind);
        }
    }
}
