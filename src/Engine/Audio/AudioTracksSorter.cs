/*
 * Editor tool that checks a set of audio clips against the sound tracks of the chosen game's track
 * table. When every track is matched, it writes the clips into the audio controller's SoundsList
 * in track-index order. Ticking validate or sort in the inspector makes OnValidate run Validate or
 * Sort. Sort reruns Validate first and writes only when it reports success. Validate matches clips
 * to tracks by exact name, can fall back to synonym sets for tracks left unmatched, and fills the
 * stats lists, the log and testOutput, which Sort then copies from.
 */
using System;
using System.Collections.Generic;
using Galtenor.Prinoza;
using Galtenor.Metagames.Heroes;
using Galtenor.Metagames.Spaceship;
using UnityEngine;

namespace Galtenor.Engine.Audio
{
    public class AudioTracksSorter : MonoBehaviour
    {
        [Header("Audio Set")]
        public AudioSet audioSet;

        /// <summary>
        /// Clips are matched to tracks by their asset name, so each name must be unique;
        /// Dictionary.Add in Validate throws on a repeated name.
        /// </summary>
        public AudioClip[] clips;

        [Header("Audio Controller to Sort")]
        public BaseAudioController audioController;

        [Header("Synonimous Sounds")]
        public bool useSynonims;

        [Serializable]
        public struct IdenticalSound
        {
            public string[] synonims;
        }

        /// <summary>
        /// Each set lists names treated as interchangeable; FindSynonims returns the first set that
        /// contains a name.
        /// </summary>
        public IdenticalSound[] synonimsSets;

        [Header("Actions")]
        public bool validate;
        public bool sort;

        [Header("Validation Stats")]
        [TextArea]
        public string log;

        public List<string> unknownClips;
        public List<string> notFoundTracks;
        public List<string> foundTracks;
        public List<string> resolvedSynonims;
        /// <summary>
        /// Clips placed at each track's Index by the last Validate; Sort copies from this into the
        /// controller.
        /// </summary>
        public AudioClip[] testOutput;

        private void OnValidate()
        {
            if (validate)
            {
                // Cleared before the call, so the action runs once per tick even if it throws.
                validate = false;
                Validate();
            }

            if (sort)
            {
                sort = false;
                Sort();
            }
        }

        /// <summary>
        /// Returns the whole first set that contains the exact name, including that name itself.
        /// Returns null when there are no sets or no set contains the name; null or empty sets are
        /// skipped.
        /// </summary>
        private string[] FindSynonims(string name)
        {
            if (synonimsSets == null || synonimsSets.Length < 1) return null;

            foreach (var set in synonimsSets)
            {
                if (set.synonims == null || set.synonims.Length < 1) continue;

                if (Array.IndexOf(set.synonims, name) >= 0) return set.synonims;
            }

            return null;
        }

        private bool Validate()
        {
            // GetDict returns null for NotDefined, so nothing runs until an audio set is chosen.
            var dict = GetDict(audioSet);
            if (dict == null)
            {
                Debug.LogError("Audio Set is not defined");
                return false;
            }

            // Only SoundTrack entries are kept; other track kinds in the table take no part in
            // matching or counting.
            var dictSounds = new Dictionary<string, AudioTrack>(dict.Count);
            foreach (var kv in dict)
            {
                if (kv.Value is SoundTrack)
                {
                    dictSounds.Add(kv.Key, kv.Value);
                }
            }

            dict = dictSounds;

            unknownClips = new List<string>();
            foundTracks = new List<string>();
            resolvedSynonims = new List<string>();
            // Each track's Index must lie in 0..count-1 of the filtered sound tracks, since it
            // indexes this array directly.
            testOutput = new AudioClip[dict.Count];

            var clipsDict = new Dictionary<string, AudioClip>(clips.Length);

            foreach (var clip in clips)
            {
                clipsDict.Add(clip.name, clip);

                string name = clip.name;
                AudioTrack track;
                if (!dict.TryGetValue(name, out track))
                {
                    // A clip whose name is not a track lands here; it is taken off again if it is
                    // later used as a synonym.
                    unknownClips.Add(name);
                }
                else
                {
                    foundTracks.Add(name);
                    testOutput[track.Index] = clip;
                }
            }

            notFoundTracks = new List<string>();
            // Tracks not matched by name are the filtered keys minus foundTracks; allKeys is kept
            // and shrunk below as synonyms resolve.
            var allKeys = new HashSet<string>(dict.Keys);
            allKeys.ExceptWith(foundTracks);
            notFoundTracks.AddRange(allKeys);

            if (useSynonims)
            {
                foreach (var name in notFoundTracks)
                {
                    var synonims = FindSynonims(name);
                    if (synonims != null)
                    {
                        // Every member of the set that exists as a clip is applied. If two
                        // synonyms both exist, the later one wins in testOutput and foundTracks
                        // gets two entries for one track, which makes the count check below fail.
                        foreach (var synName in synonims)
                        {
                            AudioClip synClip;
                            if (clipsDict.TryGetValue(synName, out synClip))
                            {
                                allKeys.Remove(name);

                                var logMsg = String.Format("{0} as {1}", name, synName);
                                resolvedSynonims.Add(logMsg);
                                foundTracks.Add(logMsg);

                                var track = dict[name];
                                testOutput[track.Index] = synClip;

                                // The clip is now used, so it no longer counts as unknown.
                                unknownClips.Remove(synName);
                            }
                        }
                    }
                }

                notFoundTracks.Clear();
                notFoundTracks.AddRange(allKeys);
            }

            var indices = new HashSet<int>();
            foreach (var track in dict.Values)
            {
                // A duplicate index only logs a warning and does not affect success; tracks
                // sharing an index write to the same slot.
                if (!indices.Add(track.Index)) Debug.LogWarningFormat("Dict has duplicate index = {0}", track.Index);
            }

            // Success needs exactly one found entry per sound track, no leftover clips and no
            // unmatched tracks. Example: 10 tracks, 9 clips matched by name plus 1 resolved
            // synonym gives 10 found, and the synonym clip leaves unknownClips, so the result is
            // SUCCESS.
            var success = foundTracks.Count == dict.Count && unknownClips.Count == 0 && notFoundTracks.Count == 0;

            var state = success ? "SUCCESS" : "WARNING";
            log = string.Format("AudioTracksSorter : found {0} matches, unknown clips : {1}, not found tracks : {2}\n{3}",
                foundTracks.Count,
                unknownClips.Count,
                notFoundTracks.Count, state);
            Debug.Log(log);

            return success;
        }


        /// <summary>
        /// Applies the validated result to the controller; any warning from Validate aborts without
        /// touching SoundsList.
        /// </summary>
        private void Sort()
        {
            var success = Validate();

            if (!success)
            {
                Debug.LogWarning("AudioTracksSorter : has warnings, can't proceed.");
                return;
            }

            int numChanges;
            if (audioController.SoundsList != null)
            {
                numChanges = 0;
                var oldLength = audioController.SoundsList.Length;
                // A shorter SoundsList is grown to fit; a longer one keeps its extra tail slots
                // unchanged.
                if (audioController.SoundsList.Length < testOutput.Length)
                {
                    // Slots added by the resize count as changes, so numChanges reports growth plus
                    // replaced clips.
                    numChanges += testOutput.Length - audioController.SoundsList.Length;
                    Array.Resize(ref audioController.SoundsList, testOutput.Length);
                }

                // Example: old length 3, new length 5, slot 1 different. The resize adds 2; the
                // loop adds 1 for slot 1 and does not count slots 3 and 4 again, so numChanges is
                // 3.
                for (var i = 0; i < testOutput.Length; i++)
                {
                    if (audioController.SoundsList[i] != testOutput[i])
                    {
                        audioController.SoundsList[i] = testOutput[i];
                        if (i < oldLength) numChanges++;
                    }
                }
            }
            else
            {
                // With no list yet, the controller takes the testOutput array itself and every
                // slot counts as a change.
                audioController.SoundsList = testOutput;
                numChanges = testOutput.Length;
            }

            Debug.LogFormat("AudioTracksSorter : successfully put all sound, num changes = {0}.", numChanges);
        }

        public enum AudioSet
        {
            NotDefined,
            Prinoza,
            Spaceship,
            Heroes
        }

        /// <summary>
        /// Maps the selection to that game's static track table; NotDefined gives null.
        /// </summary>
        private Dictionary<string, AudioTrack> GetDict(AudioSet audioSet)
        {
            switch (audioSet)
            {
                case AudioSet.Prinoza:
                    return PrinozaAudio.Tracks;
                case AudioSet.Spaceship:
                    return SpaceshipAudio.Tracks;
                case AudioSet.Heroes:
                    return HeroesAudio.Tracks;
            }

            return null;
        }
    }
}
