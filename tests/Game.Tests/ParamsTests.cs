using System;
using System.Collections.Generic;
using System.Linq;
using Galtenor.Engine.CogTasks;
using Xunit;

namespace Game.Tests
{
    public class ParamsTests
    {
        private static readonly CogTaskKind[] Kinds =
            ((CogTaskKind[])Enum.GetValues(typeof(CogTaskKind))).Where(k => k != CogTaskKind.Unknown).ToArray();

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

            Assert.Equal(KnownParams.All.Sum(set => set.Count()), vector.Size);
            foreach (var pair in vector)
            {
                Assert.Same(pair.Key, KnownParams.ByKind(pair.Key.TaskKind).Single(p => p.Name == pair.Key.Name));
            }
            Assert.Equal(1.0, vector.Normalized[KnownParams.Elemental.DiffLevel]);
            Assert.Equal(0.5, vector.Normalized[KnownParams.Constellation.NumColors]);
            Assert.Equal(5, vector.GetAsFloorToInt(KnownParams.Constellation.NumBranches));
            // 0.3 and 0.5 count three and five 0.1 steps, where 0..1 placeholders with step 1 count none.
            Assert.Equal(3 + 4 + 3 + 5 + 1, vector.GetDifficultyLevel(CogTaskKind.FireStorm));
        }

        [Fact]
        public void DefaultsHoldEveryKnownParamAtItsMin()
        {
            var defaults = new DefaultParams().GetDefaults();

            Assert.Equal(20, defaults.Size);
            foreach (var kind in Kinds)
            {
                Assert.NotEmpty(KnownParams.ByKind(kind));
                foreach (var pdef in KnownParams.ByKind(kind))
                {
                    Assert.Equal(kind, pdef.TaskKind);
                    Assert.Equal(pdef.Min, defaults[pdef]);
                }
            }
            Assert.Empty(KnownParams.ByKind(CogTaskKind.Unknown));
            Assert.Equal(1, defaults.GetAsFloorToInt(KnownParams.Elemental.DiffLevel));
            Assert.Equal(2, defaults.GetAsFloorToInt(KnownParams.Constellation.NumColors));
        }

        [Fact]
        public void CloneVectorKeepsStoredValuesAndFillsMissingParams()
        {
            var defaults = new DefaultParams();
            // An older session: Spaceship params only, one of them under a name no set knows now.
            var stored = ParamsVector.Deserialize("{\"FireStorm/num_lines\":6.0,\"PewPew/change_chance\":0.4,\"FireStorm/old_speed\":0.5}");
            Assert.Throws<ArgumentException>(() => stored.GetAsFloorToInt(KnownParams.Elemental.DiffLevel));

            var clone = defaults.CloneVector(stored);

            Assert.Equal(6.0, clone[KnownParams.FireStorm.NumLines]);
            Assert.Equal(0.4, clone[KnownParams.PewPew.ChangeChance]);
            Assert.Equal(3.0, clone[KnownParams.FireStorm.NumColors]);
            Assert.Equal(1, clone.GetAsFloorToInt(KnownParams.Elemental.DiffLevel));
            Assert.Equal(0.5, clone[ParamDefinition.FromDefinitionString("FireStorm/old_speed")]);
            Assert.Equal(21, clone.Size);

            clone[KnownParams.FireStorm.NumLines] = 7;
            Assert.Equal(6.0, stored[KnownParams.FireStorm.NumLines]);
            Assert.Equal(3, stored.Size);

            var fromNull = defaults.CloneVector(null);
            Assert.Equal(20, fromNull.Size);
            Assert.Equal(KnownParams.GolemSoul.RememberTime.Min, fromNull[KnownParams.GolemSoul.RememberTime]);
        }

        [Fact]
        public void CloneMatrixExtendsAPartialMatrixToEveryParam()
        {
            var defaults = new DefaultParams();
            var stored = ParamsMatrix.Deserialize("{\"indices\":[\"FireStorm/num_lines\",\"FireStorm/num_colors\"],"
                + "\"values\":[[1.0,0.25],[0.5,1.0]]}");

            var clone = defaults.CloneMatrix(stored);

            Assert.Equal(20, clone.Size);
            Assert.Equal(0.25, clone[KnownParams.FireStorm.NumLines, KnownParams.FireStorm.NumColors]);
            Assert.Equal(0.5, clone[KnownParams.FireStorm.NumColors, KnownParams.FireStorm.NumLines]);
            Assert.Equal(1.0, clone[KnownParams.Polygons.DiffLevel, KnownParams.Polygons.DiffLevel]);
            Assert.Equal(0.0, clone[KnownParams.Polygons.DiffLevel, KnownParams.FireStorm.NumLines]);
            Assert.Equal(0.0, clone[KnownParams.FireStorm.NumLines, KnownParams.Elemental.DiffLevel]);

            clone[KnownParams.FireStorm.NumLines, KnownParams.FireStorm.NumColors] = 0.9;
            Assert.Equal(0.25, stored[KnownParams.FireStorm.NumLines, KnownParams.FireStorm.NumColors]);
            Assert.Equal(2, stored.Size);

            var reloaded = ParamsMatrix.Deserialize(clone.Serialize());
            Assert.Equal(0.5, reloaded[KnownParams.FireStorm.NumColors, KnownParams.FireStorm.NumLines]);

            var fromNull = defaults.CloneMatrix(null);
            Assert.Equal(20, fromNull.Size);
            Assert.Equal(1.0, fromNull[KnownParams.Constellation.NumColors, KnownParams.Constellation.NumColors]);
            Assert.Equal(0.0, fromNull[KnownParams.Constellation.NumColors, KnownParams.Constellation.NumBranches]);
        }
    }
}
