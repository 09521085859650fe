/*
 * Checks that a difficulty vector stored as a JSON map from "Task/param" keys to numbers reloads
 * through ParamsVector.Deserialize. The reloaded vector must hold every known parameter, keyed by
 * the very instances KnownParams hands out. Its normalized values, floor-to-int reads and per-task
 * difficulty level must match the worked numbers below.
 */
using System.Linq;
using Galtenor.Engine.CogTasks;
using Xunit;

namespace Game.Tests
{
    public class ParamsTests
    {
        [Fact]
        public void StoredDifficultyVectorReloadsWithEveryTasksParams()
        {
            // As the cogtask_sessions DifficultyParams column holds it.
            var stored = "{\"PewPew/num_stimuli\":5.0,\"PewPew/num_stimuli_changes\":2.0,\"PewPew/change_chance\":0.7,"
                + "\"FireStorm/num_lines\":3.0,\"FireStorm/num_colors\":4.0,\"FireStorm/change_chance\":0.3,"
                + "\"FireStorm/change_check_freq\":0.5,\"FireStorm/num_orbs_changes_color\":1.0,"
                + "\"LaserDrones/num_orbs\":6.0,\"LaserDrones/num_colors\":2.0,\"LaserDrones/orbs_speed\":3.0,"
                + "\"Constellation/num_colors\":4.0,\"Constellation/num_branches\":5.0,"
                + "\"Elemental/diff_level\":100.0,"
                + "\"GolemSoul/num_cubes\":10.0,\"GolemSoul/num_cubes_add\":3.0,\"GolemSoul/remember_time\":10.0,"
                + "\"Polygons/diff_level\":2.0,\"Polygons/rotation_range\":4.0,\"Polygons/change_direction\":1.0}";
            var vector = ParamsVector.Deserialize(stored);

            // Size must equal the count across all known parameter sets, so no known parameter is
            // dropped or duplicated on load.
            Assert.Equal(KnownParams.All.Sum(set => set.Count()), vector.Size);
            foreach (var pair in vector)
            {
                // Assert.Same checks reference identity, so loaded keys can be used
                // interchangeably with the KnownParams fields.
                Assert.Same(pair.Key, KnownParams.ByKind(pair.Key.TaskKind).Single(p => p.Name == pair.Key.Name));
            }
            // Elemental/diff_level of 100 normalizes to 1.0, and Constellation/num_colors of 4
            // normalizes to 0.5.
            Assert.Equal(1.0, vector.Normalized[KnownParams.Elemental.DiffLevel]);
            Assert.Equal(0.5, vector.Normalized[KnownParams.Constellation.NumColors]);
            Assert.Equal(5, vector.GetAsFloorToInt(KnownParams.Constellation.NumBranches));
            // 0.3 and 0.5 count three and five 0.1 steps, where 0..1 placeholders with step 1 count none.
            Assert.Equal(3 + 4 + 3 + 5 + 1, vector.GetDifficultyLevel(CogTaskKind.FireStorm));
        }
    }
}
