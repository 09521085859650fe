// Stand-in for UnityEngine's legacy Animation, AnimationState, AnimationClip and Animator: data holders, nothing is animated.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get; private set; }
    }

    public sealed class AnimationClip : Object
    {
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        public bool isPlaying
        {
            get { return false; }
        }

        public AnimationState this[string name]
        {
            get { return states.Find(s => s.name == name); }
        }

        public bool Play()
        {
            return false;
        }

        public bool Play(string animation)
        {
            return false;
        }

        public void CrossFade(string animation, float fadeLength)
        {
        }

        // The scene's clips, one state each under its name.
        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName });
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public IEnumerator GetEnumerator()
        {
            return states.GetEnumerator();
        }
    }

    public class Animator : Behaviour
    {
        public void SetInteger(string name, int value)
        {
        }

        public void SetBool(string name, bool value)
        {
        }
    }
}
