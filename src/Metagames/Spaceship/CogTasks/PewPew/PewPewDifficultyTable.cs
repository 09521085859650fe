/*
 * Supplies 18 fixed PewPew difficulty levels, each a row of three parameters turned into a
 * ParamsVector on request. Levels are 0-based indexes into the table. Valid levels run from 0 to
 * GetNumLevels() - 1, and any other value throws IndexOutOfRangeException.
 */
using System.Collections.Generic;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    public class PewPewDifficultyTable : ICogTaskDifficultyTable
    {
        /// <summary>
        /// One level's parameter values, kept as doubles because the ParamsVector is built from a
        /// double-valued dictionary.
        /// </summary>
        struct DiffParams
        {
            public double numStimuli;
            public double numStimuliChanges;
            public double changeChance;

            // A method to convert the DiffParams structure to dictionary.
            public Dictionary<ParamDefinition, double> ToDict()
            {
                // A new dictionary is built on each call, so separate ParamsVector instances never
                // share one.
                return new Dictionary<ParamDefinition, double>
                {
                    { KnownParams.PewPew.NumStimuli, numStimuli },
                    { KnownParams.PewPew.NumStimuliChanges, numStimuliChanges },
                    { KnownParams.PewPew.ChangeChance, changeChance }
                };
            }
        }

        // A table of difficulties.
        static readonly DiffParams[] table = {            
            new DiffParams { numStimuli = 4, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 5, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 5, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 5, numStimuliChanges = 2, changeChance = 1 },
            new DiffParams { numStimuli = 6, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 6, numStimuliChanges = 2, changeChance = 1 },
            new DiffParams { numStimuli = 7, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 7, numStimuliChanges = 2, changeChance = 1 },
            new DiffParams { numStimuli = 7, numStimuliChanges = 3, changeChance = 1 },
            new DiffParams { numStimuli = 8, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 8, numStimuliChanges = 2, changeChance = 1 },
            new DiffParams { numStimuli = 8, numStimuliChanges = 3, changeChance = 1 },
            new DiffParams { numStimuli = 8, numStimuliChanges = 4, changeChance = 1 },
            new DiffParams { numStimuli = 9, numStimuliChanges = 1, changeChance = 1 },
            new DiffParams { numStimuli = 9, numStimuliChanges = 2, changeChance = 1 },
            new DiffParams { numStimuli = 9, numStimuliChanges = 3, changeChance = 1 },
            new DiffParams { numStimuli = 9, numStimuliChanges = 4, changeChance = 1 },
            new DiffParams { numStimuli = 9, numStimuliChanges = 5, changeChance = 1 }
        };

        public int GetNumLevels()
        {
            // Equals the row count, 18.
            return table.Length;
        }

        public ParamsVector GetParamsForLevel(int level)
        {
            // Example: level 3 reads the row with 5 stimuli, 2 changes and change chance 1. Within
            // each stimulus count the changes climb from 1, and changeChance is 1 at every level.
            return new ParamsVector(table[level].ToDict());
        }
    }
}
