/*
 * Loads game scenes by level enum and keeps a history of every level requested, from which the
 * first and previous levels are read. Before the first load, the scene already open is recorded if
 * it maps to a known level. Each load clears the input controller's filters, listeners and filter
 * exceptions before switching scenes. Level values and scene names are converted through a fixed
 * table.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Engine.Input;
using Galtenor.Tools;

namespace Galtenor.Engine
{
    public class GaltenorApplication
    {
        /// <summary>
        /// Entries are only appended, so the last entry is the level most recently requested.
        /// </summary>
        private static readonly List<GaltenorLevel> s_LevelsStack = new List<GaltenorLevel>(64);

        public static void LoadLevel(GaltenorLevel level)
        {
            if (s_LevelsStack.Count <= 0)
            {
                var l = LoadedLevel;
                if (l != GaltenorLevel.Unidentified)
                {
                    s_LevelsStack.Add(l);
                }
            }

            var levelName = GaltenorLevelDefinitions.GetLevelName(level);
            InputController.Instance.ClearFilters();
            InputController.Instance.ClearListeners();
            InputController.Instance.ClearFiltersExceptions();
            s_LevelsStack.Add(level);
            SmartLevelLoader.LoadLevel(levelName);
        }

        public static GaltenorLevel PrevLevel
        {
            // Example: the history TitleScreen, Prinoza, Spaceship gives Prinoza; with fewer than
            // two entries the result is Unidentified.
            get { return s_LevelsStack.Count > 1 ? s_LevelsStack[s_LevelsStack.Count - 2] : GaltenorLevel.Unidentified; }
        }

        public static GaltenorLevel FirstLevel
        {
            get
            {
                if (s_LevelsStack.Count > 0)
                {
                    // A leading TitleScreen is skipped, so the same history gives Prinoza as the
                    // first level.
                    if (s_LevelsStack[0] == GaltenorLevel.TitleScreen)
                    {
                        return s_LevelsStack.Count > 1 ? s_LevelsStack[1] : GaltenorLevel.Unidentified;
                    }
                    else
                    {
                        return s_LevelsStack[0];
                    }
                }
                return GaltenorLevel.Unidentified;
            }
        }

        public static GaltenorLevel LoadedLevel
        {
            get
            {
                // Unidentified when the open scene's name is not in the table.
                return GaltenorLevelDefinitions.GetDefinitionByName(Application.loadedLevelName);
            }
        }
    }

    internal static class GaltenorLevelDefinitions
    {
        private static readonly Dictionary<GaltenorLevel, string> s_LevelNames = new Dictionary<GaltenorLevel, string>()
        {
            { GaltenorLevel.TitleScreen, "TitleScreen" },
            { GaltenorLevel.Prinoza, "Prinoza" },
            { GaltenorLevel.HallOfFame, "HallOfFame" },
            { GaltenorLevel.Spaceship, "Spaceship" },
            { GaltenorLevel.Heroes, "Heroes" },
            { GaltenorLevel.LoginMenu, "Login" },
            { GaltenorLevel.UserMenu, "UserMenu" },
            { GaltenorLevel.Launcher, "Launcher" }
        };

        public static GaltenorLevel GetDefinitionByName(string name)
        {
            foreach (var kv in s_LevelNames)
            {
                if (kv.Value == name) return kv.Key;
            }
            return GaltenorLevel.Unidentified;
        }

        public static string GetLevelName(GaltenorLevel level)
        {
            string levelName;
            // Unidentified, or any level without a scene name, throws here, before LoadLevel
            // clears any input state.
            if (!s_LevelNames.TryGetValue(level, out levelName))
            {
                throw new KeyNotFoundException(string.Format("Unknown GaltenorLevel : {0}", level));
            }

            return s_LevelNames[level];
        }
    }
}
