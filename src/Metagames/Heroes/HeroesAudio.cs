/*
 * Plays a Heroes sound by event id. The constructor registers a Play event for the given id and
 * optional speaker, and the overridden GetTrack resolves that id through a static table to its
 * AudioTrack. The string constants name the ids for path selection, hero actions and the Golem
 * Soul, Elemental Unity and Constellation Memory tasks. The table pairs each of them, plus two ids
 * from the base type, with a music or sound track. An id that is not in the table resolves to
 * null.
 */
using System.Collections.Generic;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;

namespace Galtenor.Metagames.Heroes
{
    /// <summary>
    /// Each instance stands for one play request; all instances share the static Tracks table.
    /// </summary>
    public class HeroesAudio : BaseAudioEvent
    {
        /// <summary>
        /// The base constructor runs first with AudioEventType.Play, so every HeroesAudio is a play
        /// event; Init then gets the same id and the speaker, which stays null when the caller
        /// passes none.
        /// </summary>
        public HeroesAudio(EventSource source, string eventId, AudioSpeaker speaker = null)
            : base(source, eventId, AudioEventType.Play)
        {
            Init(eventId, speaker);
        }

        #region Track IDs

        // Music
        public const string Music = "heroes_ost_01";

        // Ground path selection
        public const string PathSelection = "path_selection";

        // Three heroes appear
        public const string ThreeHeroesAppearing = "hero_selection_mode";

        // Hero moves to its location
        public const string HeroSelection = "hero_selection";

        // Heroes are walking from top to bottom
        public const string HeroAppearingRoad = "hero_appearing_road";

        // Bonus sample appears
        public const string BonusAppearing = "bonus_appearing";

        // Crystal sample appears
        public const string CrystalAppearing = "crystal_appearing";

        // Hero harvest crystal
        public const string EndOfCrystalHarvest = "crystal_harvest";

        // Hero harvest Bonus
        public const string EndOfBonusHarvest = "bonus_harvest";

        // Melle attack animations
        public const string MelleAttackZipsy = "melee_attack_zipsy";
        /// <summary>
        /// As const strings these values are inlined wherever they are used; changing one also
        /// changes the key looked up in Tracks, because the table is built from the same constants.
        /// </summary>
        public const string MelleAttackANU = "melee_attack_anu";
        public const string MelleAttackShedu = "melee_attack_shedu";

        // Range attack animations
        public const string RangeAttackZipsy = "range_attack_zipsy";
        /// <summary>
        /// Only Zipsy and Shedu have a range-attack id; ANU has none here, so there is no key to
        /// look up for an ANU range sound.
        /// </summary>
        public const string RangeAttackShedu = "range_attack_shedu";

        // Heroe is defeated
        public const string HeroDisappearing = "hero_disappearing";

        // Heroe is killed by goblin
        public const string HeroIsKilled = "hero_killing";

        // Crystal flies up to hero
        public const string CrystalFlyingUp = "flying_crystals";

        // ------------------------ Golem Soul sounds ------------------------

        // Sample cubes appear
        public const string GSSampleCubesAppearing = "golem_soul_sample_cubes_appearing";

        // Sample cubes disappear
        public const string GSSampleCubesDisappearing = "golem_soul_cubes_disappearing";

        // Task cubes appear
        public const string GSTaskCubesAppearing = "golem_soul_task_cubes_appearing";

        // Task verification
        public const string GSGolemSoulSelection = "golem_soul_selecting_soul";
        /// <summary>
        /// Selecting a soul, destroying a stone and picking a wrong stone each have their own id,
        /// so each maps to its own SoundTrack entry.
        /// </summary>
        public const string GSDestroyingStone = "golem_soul_destroy_stone";
        public const string GSWrongStone = "golem_soul_wrong_stone";

        // Correct answer
        public const string GSRotatingStones = "golem_soul_rotating_cubes";
        public const string GSEndOfGolemSoul = "golem_soul_end";

        // ------------------------ Elemental Unity ------------------------

        // Sample cubes appear
        public const string EUSampleCubesAppearing = "elemental_unity_cubes_appearing";

        // Cubes moves back
        public const string EUCubesMovesBack = "elemental_unity_cubes_disappearing";

        // Correct answer
        public const string EURotatingStones = "elemental_unity_rotating_cubes";
        public const string EUEndOfElementalUnity = "elemental_unity_end";

        // ------------------------ Constellation Memory ------------------------

        // Sample spheres appear
        public const string CMSampleSpheresAppearing = "constellation_memory_first_spheres";

        // Spheres combine into one
        public const string CMSpheresCombineIntoOne = "constellation_memory_spheres_in";
        public const string CMSpheresAppearFromOne = "constellation_memory_spheres_out";

        // Ray choice verification
        public const string CMRightSphere = "constellation_memory_right_answer";
        /// <summary>
        /// Right and wrong sphere picks map to different SoundTrack entries in Tracks, so each
        /// answer has its own sound.
        /// </summary>
        public const string CMWrongSphere = "constellation_memory_wrong_answer";
        public const string CMEndOfConstellationMemory = "constellation_memory_end";

        #endregion Track IDs

        #region Tracks

        /// <summary>
        /// Keys must be unique: a repeated key makes the collection initializer throw during static
        /// initialization, and the type then cannot be used. ButtonClick and Achievement have no
        /// declaration in this class, so they resolve to inherited members. Every SoundTrack here
        /// has a distinct first argument from 0 to 35, and the MusicTrack also uses 0. The field is
        /// readonly only as a reference, so entries could still be added or replaced at run time.
        /// </summary>
        public static readonly Dictionary<string, AudioTrack> Tracks = new Dictionary<string, AudioTrack>
        {
            { Music, new MusicTrack(0, true) },

            // Menu
            { ButtonClick, new SoundTrack(34) },
            { Achievement, new SoundTrack(35) },

            // Path Selection
			{ PathSelection,            new SoundTrack(0) },
			{ ThreeHeroesAppearing,     new SoundTrack(1, 0.35f) },
			{ HeroSelection,            new SoundTrack(2) },
			{ HeroAppearingRoad,        new SoundTrack(11, 0.55f, true) },
			{ BonusAppearing,           new SoundTrack(22) },
			{ CrystalAppearing,         new SoundTrack(23) },
			{ EndOfCrystalHarvest,      new SoundTrack(24, 0.75f) },
			{ EndOfBonusHarvest,        new SoundTrack(25, 0.75f) },
			{ MelleAttackZipsy,         new SoundTrack(26, 0.65f, true) },
			{ MelleAttackANU,           new SoundTrack(27, 0.8f, true) },
			{ MelleAttackShedu,         new SoundTrack(28, 0.65f, true) },
			{ RangeAttackZipsy,         new SoundTrack(29, 0.65f, true) },
			{ RangeAttackShedu,         new SoundTrack(30, 0.65f, true) },
			{ HeroDisappearing,         new SoundTrack(31) },
			{ HeroIsKilled,             new SoundTrack(32) },
			{ CrystalFlyingUp,          new SoundTrack(33) },

			// Golem Soul
			{ GSSampleCubesAppearing,   new SoundTrack(3, true) },
			{ GSSampleCubesDisappearing,new SoundTrack(4, true) },
			{ GSTaskCubesAppearing,     new SoundTrack(5, true) },
			{ GSGolemSoulSelection,     new SoundTrack(6) },
			{ GSDestroyingStone,        new SoundTrack(7) },
			{ GSWrongStone,             new SoundTrack(8) },
			{ GSRotatingStones,         new SoundTrack(9) },
			{ GSEndOfGolemSoul,         new SoundTrack(10, true) },

			// Elemental Unity
			{ EUSampleCubesAppearing,   new SoundTrack(12, true) },
			{ EUCubesMovesBack,         new SoundTrack(13, true) },
			{ EURotatingStones,         new SoundTrack(14) },
			{ EUEndOfElementalUnity,    new SoundTrack(15, true) },

			// Constellation Memory
			{ CMSampleSpheresAppearing, new SoundTrack(16, true) },
			{ CMSpheresCombineIntoOne,  new SoundTrack(17, true) },
			{ CMSpheresAppearFromOne,   new SoundTrack(18, true) },
			{ CMRightSphere,            new SoundTrack(19) },
			{ CMWrongSphere,            new SoundTrack(20) },
			{ CMEndOfConstellationMemory, new SoundTrack(21, true) }
		};

		protected override AudioTrack GetTrack(string eventId)
		{
            AudioTrack track;
            // TryGetValue returns null for an id that is not in Tracks instead of throwing
            // KeyNotFoundException; a null eventId still throws ArgumentNullException from
            // Dictionary.
            return Tracks.TryGetValue(eventId, out track) ? track : null;
        }
		
		#endregion
    }
}
