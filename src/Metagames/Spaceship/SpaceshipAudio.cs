/*
 * Maps the spaceship game's audio event ids to track settings and plays them as audio events. Each
 * SpaceshipAudio is a play event for one id. GetTrack answers lookups from the static Tracks
 * table. The string constants are the ids callers pass as eventId. They are grouped as music,
 * enemies, player, weapon change, wave title, bonuses, and the firestorm, laser drone and pew-pew
 * sets.
 */
using System.Collections.Generic;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;

namespace Galtenor.Metagames.Spaceship
{
    public class SpaceshipAudio : BaseAudioEvent
    {
        /// <summary>
        /// The only key mapped to a MusicTrack; every other entry is a SoundTrack.
        /// </summary>
        public const string Music = "galtenor_space_loopable_jg_v01";

        /// <summary>
        /// Every constant declared here has an entry in Tracks. A new constant needs one too, or
        /// GetTrack returns null for it.
        /// </summary>
        public const string EnemyAppears = "enemy_appears";
        public const string EnemyDestruction = "enemy_destruction";
        public const string EnemyShieldDestruction = "enemy_shield_destruction";
        public const string FighterShooting = "fighter_shooting";
        public const string BattleshipShooting = "battleship_shooting";
        public const string CruiserShooting = "cruiser_shooting";

        public const string PlayerDestruction = "player_destruction";
        public const string PlayerArmorDamage = "player_armor_damage";
        public const string PlayerShieldDamage = "player_shield_damage";
        public const string PlayerShieldDestruction = "player_shield_destruction";
        public const string WeaponChanging = "weapon_changing";

        public const string WaveTitle = "wave_title";

        /// <summary>
        /// These two keys are PascalCase, unlike the rest. The dictionary compares strings
        /// case-sensitively by default, so callers must pass exactly this text.
        /// </summary>
        public const string BonusBomb = "BonusBomb";
        public const string BonusHealth = "BonusHealth";

        public const string FirestormDronesAppears = "firestorm_drones_appears";
        public const string FirestormFires = "firestorm_fires";
        public const string FirestormFireButton = "firestorm_fire_button";
        public const string FirestormLineSelection = "firestorm_line_selection";
        public const string FirestormOrbChangesColor = "firestorm_orb_changes_color";
        public const string FirestormRotatingRings = "firestorm_rotating_rings";
        public const string FirestormSwappingRings = "firestorm_swapping_rings";

        public const string LaserDronesAppears = "laser_drones_appears";
        public const string LaserDronesFires = "laser_drones_fires";
        public const string LaserDronesMoves = "laser_drones_moves";
        public const string LaserDronesWrongAnswer = "laser_drones_wrong_answer";

        public const string PewPewFires = "pew_pew_fires";
        public const string PewPewNewQuestion = "pew_pew_new_question";
        public const string PewPewWrongAnswer = "pew_pew_wrong_answer";
        public const string PewPewChangingStimulus = "pew_pew_changing_stimulus";
        public const string PewPewFourLittledudesGodown = "pew_pew_four_littledudes_godown";
        public const string PewPewFourLittledudesPopup = "pew_pew_four_littledudes_popup";
        public const string PewPewHit = "pew_pew_hit";

        /// <summary>
        /// Built once, when the type is first used. A duplicate key, including a clash with the
        /// inherited ButtonClick, Achievement or NoMoney values, throws during type initialization
        /// and leaves SpaceshipAudio unusable.
        /// </summary>
        public static readonly Dictionary<string, AudioTrack> Tracks = new Dictionary<string, AudioTrack>
        {
            {Music, new MusicTrack(0, true)},

            {ButtonClick, new SoundTrack(29, 1f, false)},
            {Achievement, new SoundTrack(30, 1f, false)},
            {NoMoney, new SoundTrack(31, 1f, false)},

            {EnemyAppears, new SoundTrack(0, 1f, true)},
            {EnemyDestruction, new SoundTrack(1, 1f, false)},
            {EnemyShieldDestruction, new SoundTrack(19, 1f, false)},

            {FighterShooting, new SoundTrack(2, 1f, true)},
            {BattleshipShooting, new SoundTrack(17, 1f, true)},
            {CruiserShooting, new SoundTrack(18, 1f, true)},

            {PlayerDestruction, new SoundTrack(3, 0.6f, false)},
            {PlayerArmorDamage, new SoundTrack(20, 1f, false)},
            {PlayerShieldDamage, new SoundTrack(21, 1f, false)},
            {PlayerShieldDestruction, new SoundTrack(4, 1f, false)},

            {WeaponChanging, new SoundTrack(5, 1f, true)},
            
            {WaveTitle,new SoundTrack(28, 1f, true)},
            
            {BonusBomb, new SoundTrack(32, 1f, true)},
            {BonusHealth, new SoundTrack(33, 1f, true)},
            
            {FirestormDronesAppears, new SoundTrack(6, 1f, false)},
            {FirestormFires, new SoundTrack(7, 1f, false)},
            {FirestormFireButton, new SoundTrack(24, 1f, false)},
            {FirestormLineSelection, new SoundTrack(25, 0.5f, false)},
            {FirestormOrbChangesColor, new SoundTrack(26, 1f, false)},
            {FirestormRotatingRings, new SoundTrack(8, 1f, false)},
            {FirestormSwappingRings, new SoundTrack(9, 1f, false)},

            {LaserDronesAppears, new SoundTrack(10, 1f, false)},
            {LaserDronesFires, new SoundTrack(11, 1f, false)},
            {LaserDronesMoves, new SoundTrack(27, 0.5f, true)},
            {LaserDronesWrongAnswer, new SoundTrack(12, 1f, false)},

            {PewPewFires, new SoundTrack(13, 1f, false)},
            {PewPewNewQuestion, new SoundTrack(22, 0.5f, false)},
            {PewPewWrongAnswer, new SoundTrack(23, 1f, false)},
            {PewPewChangingStimulus, new SoundTrack(14, 1f, false)},
            {PewPewFourLittledudesGodown, new SoundTrack(15, 1f, false)},
            {PewPewFourLittledudesPopup, new SoundTrack(16, 1f, true)},
            {PewPewHit, new SoundTrack(34, 0.87f, true)}
        };

        /// <summary>
        /// Always creates a play event, whatever eventId names. The id and the optional speaker,
        /// null by default, are passed to Init.
        /// </summary>
        public SpaceshipAudio(EventSource source, string eventId, AudioSpeaker speaker = null) :
            base(source, eventId, AudioEventType.Play)
        {
            Init(eventId, speaker);
        }

        protected override AudioTrack GetTrack(string eventId)
        {
            // Unknown ids return null instead of throwing. For example, "bonusbomb" in lower case
            // is not found.
            return Tracks.ContainsKey(eventId) ? Tracks[eventId] : null;
        }
    }
}
