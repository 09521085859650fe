/*
 * Decides when each hero's info panel appears or fades, and takes the panels from a pool.
 * SetTarget on a button that already has a panel re-attaches it at once. Otherwise the button is
 * held as the single pending target, and Update spawns its panel after appearPredelay seconds.
 * DropTarget starts the panel's fade and cancels the wait if that button was pending. Display
 * names come from a table keyed by hero side and type, built in Awake. Init must supply the
 * HeroesController before SetTarget is called.
 */
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class HeroInfoPanelsController : MonoBehaviour, IEqualityComparer<int>
    {
        [System.Serializable]
        public struct HeroName
        {
            public HeroSide side;
            public HeroesHero.HeroTypeName type;
            public string name;
        }

        [Header("Params")]
        public float scaleDistanceFactor = 0.01f;
        public float appearPredelay = 0.5f;

        [Header("Texts")]
        public HeroName[] names;

        [Header("References")]
        public PrefabsPool infoPanelsPool;

        private Dictionary<int, string> namesDict;

        [TextArea]
        public string statsFormat = "{0} HP\n{1} DMG";

        private float predelayTimer = -1;
        private HeroSelectionButton predelayBtn;
        private HeroInfoType predelayType;
        private HeroesController controller;

        /// <summary>
        /// The class serves as namesDict's own int comparer: plain equality, with the key itself as
        /// its hash.
        /// </summary>
        bool IEqualityComparer<int>.Equals(int x, int y)
        {
            return x == y;
        }

        int IEqualityComparer<int>.GetHashCode(int obj)
        {
            return obj;
        }

        private void Awake()
        {
            namesDict = new Dictionary<int, string>(names.Length, this);
            foreach (var heroName in names)
            {
                // Side goes in the high 16 bits and type in the low ones; e.g. side 1, type 2
                // gives 65538. A repeated side and type pair in names makes Add throw.
                var key = (((int)heroName.side) << 16) | ((int)heroName.type);
                namesDict.Add(key, heroName.name);
            }
        }

        private string GetName(HeroesHero hero)
        {
            // Must pack exactly as Awake does; a pair with no configured name yields null.
            var key = (((int)hero.side) << 16) | ((int)hero.heroType);
            string result;
            if (namesDict.TryGetValue(key, out result))
            {
                return result;
            }

            return null;
        }

        public void Init(HeroesController controller)
        {
            this.controller = controller;
        }

        public void Clean()
        {
            infoPanelsPool.RecycleAll();

            // Dropping the pending target as well keeps Update from spawning a panel after the
            // pool was emptied.
            predelayTimer = -1;
            predelayBtn = null;
            predelayType = HeroInfoType.BattleInfo;
        }

        public void SetTarget(HeroSelectionButton heroSelectionButton, HeroInfoType type = HeroInfoType.BattleInfo)
        {
            // While the metagame is not playing, the request changes nothing, not even a pending
            // target.
            if (!controller.IsMetagamePlaying)
            {
                return;
            }

            if (heroSelectionButton.InfoPanel != null)
            {
                // Immediate re-attach also turns a fading panel back to appearing.
                Assign(heroSelectionButton, type);
            }
            else
            {
                // A new request replaces any pending one, so only one button can wait at a time.
                predelayTimer = 0f;
                predelayType = type;
                predelayBtn = heroSelectionButton;
            }
        }

        private void Update()
        {
            if (predelayBtn != null)
            {
                predelayTimer += Time.deltaTime;
                if (predelayTimer >= appearPredelay)
                {
                    Assign(predelayBtn, predelayType);

                    predelayTimer = -1;
                    predelayBtn = null;
                }
            }
        }

        private bool Assign(HeroSelectionButton heroSelectionButton, HeroInfoType type)
        {
            var infoPanel = heroSelectionButton.InfoPanel;
            var heroName = GetName(heroSelectionButton.hero);
            if (infoPanel == null)
            {
                // Which pooled type is spawned follows the info type: index 0 as HeroInfoPanel for
                // battle info, index 1 as HeroInfoSelectPanel for selection.
                if (type == HeroInfoType.BattleInfo)
                {
                    infoPanel = infoPanelsPool.Spawn<HeroInfoPanel>(0);
                }
                else if (type == HeroInfoType.SelectInfo)
                {
                    infoPanel = infoPanelsPool.Spawn<HeroInfoSelectPanel>(1);
                }
                infoPanel.Attach(heroName, statsFormat, heroSelectionButton.hero, scaleDistanceFactor);
                // Later SetTarget and DropTarget calls find the panel through this button field;
                // the panel sets it back to null when it finishes hiding.
                heroSelectionButton.InfoPanel = infoPanel;
                return true;
            }

            // Returns false to mark that an existing panel was reused rather than spawned.
            infoPanel.Attach(heroName, statsFormat, heroSelectionButton.hero, scaleDistanceFactor);
            return false;
        }

        public void DropTarget(HeroSelectionButton heroSelectionButton)
        {
            var infoPanel = heroSelectionButton.InfoPanel;
            if (infoPanel != null)
            {
                infoPanel.Detach();
            }

            // A drop before the delay ends cancels the spawn, so brief hovers never show a panel.
            if (ReferenceEquals(heroSelectionButton, predelayBtn))
            {
                predelayBtn = null;
                predelayTimer = -1;
            }
        }
    }
}
