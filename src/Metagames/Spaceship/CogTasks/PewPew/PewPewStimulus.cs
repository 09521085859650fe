using Galtenor.Tutorial;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    /// <summary>
    /// A box holding one coloured monster; Index is the monster prefab, Color the colour index.
    /// </summary>
    public class PewPewStimulus : MonoBehaviour
    {
        public MonsterBoxAnimator box;
        public Transform beamPivot;
        public TutorialHighlight Hightlight;

        public int Index { get; private set; }
        public int Color { get; private set; }
        public Transform Monster { get; private set; }
        public bool IsInited { get; private set; }

        /// <summary>
        /// Puts the monster into the box and paints it; also called on an inited box to swap its monster.
        /// </summary>
        public void Init(int index, int color, Material material, Transform monster, bool debug)
        {
            Reinit(index, color);
            Monster = monster;
            IsInited = true;
            box.PutMonster(monster);
            foreach (var r in monster.GetComponentsInChildren<Renderer>())
            {
                r.material = material;
            }
            if (debug)
            {
                Debug.LogFormat("PewPew stimulus {0}: monster {1}, colour {2}", name, index, color);
            }
        }

        /// <summary>
        /// Changes the data only; the monster is swapped by the next Init.
        /// </summary>
        public void Reinit(int index, int color)
        {
            Index = index;
            Color = color;
        }

        public void Reset()
        {
            IsInited = false;
            Monster = null;
        }

        public void SetPopped(bool popped)
        {
            box.AnimateHide(popped ? 0f : 1f);
        }

        public void SetVisibility(bool visible)
        {
            Monster.gameObject.SetActive(visible);
        }

        public void AnimatePop(float progress)
        {
            box.AnimateHide(1f - progress);
        }

        public void AnimatePush(float progress)
        {
            box.AnimateHide(progress);
        }

        public void AnimateCapClose(float progress)
        {
            box.AnimateCapClose(progress);
        }

        /// <summary>
        /// Same monster and same colour. A plain overload: List.IndexOf still finds the box itself.
        /// </summary>
        public bool Equals(PewPewStimulus other)
        {
            return other.Index == Index && other.Color == Color;
        }
    }
}
