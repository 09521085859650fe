/*
 * Keeps the Heroes metagame's saved progress (a best score per level, an in-progress savegame and
 * a count of opened levels) in a HeroesMetagameData object held by the BaseDataParser base.
 * UpdateLevelScore writes into the level's record, appending one when the index is past the end.
 * Flush then passes the encoded data and the summed score to callbacks.Update. Only fields tagged
 * JsonProperty are written, because each nested data class opts in to serialization, and stored
 * scores can only rise.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Tutorial;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Galtenor.Metagames.Heroes
{
    public class HeroesDataParser : BaseDataParser<HeroesDataParser.HeroesMetagameData>
    {
        /// <summary>
        /// When no record exists for index, the new record is appended at position Count. It sits
        /// at the requested index only if index equals the current count.
        /// </summary>
        public void UpdateLevelScore(int index, int score)
        {
            var levelData = Data.GetLevelData(index);
            if (levelData == null)
            {
                levelData = Data.AddLevelData();
            }

            // Goes through the Score setter, so a lower score than the stored one leaves the
            // record unchanged.
            levelData.Score = score;
        }

        public override void Flush()
        {
            // The total sums the stored score of every level record.
            callbacks.Update(Encode(), Data.GetTotalScore());
        }

        /// <summary>
        /// Returns the live savegame object, so changes made through it are part of the data the
        /// next Flush encodes.
        /// </summary>
        public HeroesSavegame Savegame
        {
            get { return Data.Savegame; }
        }

        protected override HeroesMetagameData GetDefaultData()
        {
            return new HeroesMetagameData();
        }

        /// <summary>
        /// OptIn serialization writes only the JsonProperty-tagged private fields; the public
        /// properties are derived from them.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class HeroesMetagameData
        {
            [JsonProperty]
            private List<HeroesLevelData> levels = null;

            [JsonProperty]
            private HeroesSavegame savegame = null;

            /// <summary>
            /// Stored one above the index exposed by LevelsOpened, so the default of 1 reads as 0.
            /// </summary>
            [JsonProperty]
            private int levelsOpened = 1;

            public HeroesMetagameData()
            {
                levels = new List<HeroesLevelData>();
            }

            public HeroesSavegame Savegame
            {
                get
                {
                    // Created on first read, so data deserialized without a savegame entry still
                    // yields a non-null object.
                    if (savegame == null)
                    {
                        savegame = new HeroesSavegame { Level = -1, Wave = 0, Score = 0, Health = -1 };
                    }
                    return savegame;
                }
            }

            public int LevelsOpened
            {
                get { return levelsOpened - 1; }
            }

            /// <summary>
            /// Stores levelIndex + 1 and reports whether that changed it. With levelsOpened at 3,
            /// SetLevelOpened(2) returns false, and SetLevelOpened(4) stores 5 and returns true.
            /// Only equality is tested, so a smaller index also overwrites the value.
            /// </summary>
            public bool SetLevelOpened(int levelIndex)
            {
                if (levelsOpened == levelIndex + 1)
                {
                    return false;
                }

                levelsOpened = levelIndex + 1;
                return true;
            }

            public HeroesLevelData GetLevelData(int index)
            {
                // An index at or past Count gives null rather than throwing; a negative index
                // still reaches the list indexer.
                return index < levels.Count ? levels[index] : null;
            }

            public HeroesLevelData AddLevelData()
            {
                var levelData = new HeroesLevelData();
                levels.Add(levelData);
                return levelData;
            }

            public int GetTotalScore()
            {
                var totalScore = 0;

                foreach (var level in levels)
                {
                    totalScore += level.Score;
                }

                return totalScore;
            }

            /// <summary>
            /// Same sum, but levelScore replaces the stored score at currentLevel. Stored [10, 40,
            /// 5] with currentLevel 1 and levelScore 25 gives 10 + 25 + 5 = 40. If currentLevel is
            /// not below Count, levelScore is not counted at all.
            /// </summary>
            public int GetTotalScore(int currentLevel, int levelScore)
            {
	            var totalScore = 0;
	            var indexLevel = 0;
                
	            foreach (var level in levels)
	            {
		            if (indexLevel == currentLevel)
		            {
			            totalScore += levelScore;
		            }
		            else
		            {
			            totalScore += level.Score;
					}

		            indexLevel++;
	            }

	            return totalScore;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class HeroesLevelData
        {
            [JsonProperty]
            private int score;

            /// <summary>
            /// The setter keeps the maximum: assigning 30 over 50 leaves 50, and assigning 70
            /// stores 70. A negative value never replaces the initial 0.
            /// </summary>
            public int Score
            {
                get { return score; }
                set
                {
                    if (value > score)
                    {
                        score = value;
                    }
                }
            }
        }

        /// <summary>
        /// Carries no opt-in attribute, so its four public properties are serialized under
        /// Newtonsoft's default rules when the savegame field is written.
        /// </summary>
        public class HeroesSavegame
        {
            public int Level { get; set; }
            public int Wave { get; set; }
            public int Score { get; set; }
            public int Health { get; set; }
        }
    }

}
