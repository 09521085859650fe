/*
 * Coordinates the Hall of Fame achievements screen. On Start it takes the current environment and
 * initializes each listed group controller with itself. It then serves per-kind background sprites
 * and icon colours to those groups, and closes the other groups' popups when one opens. If no
 * environment is current, it logs an error and no group is initialized.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Quests;
using Galtenor.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.HallOfFame
{
    /// <summary>
    /// Holds one set of background sprites per icon kind: pending, completed but unread, and
    /// completed and read.
    /// </summary>
    [Serializable]
    public class AchievementIconKindSprites
    {
        public AchievementIconKind kind;

        public Sprite backgroundPending;
        public Sprite backgroundUnread;
        public Sprite backgroundRead;
    }

    public class AchievementsGuiController : MonoBehaviour
    {
        [Header("References")]        
        public SimpleButton quitButton;

        [Header("Sprites")]
        public AchievementIconKindSprites[] sprites;

        [Header("Controllers")]
        public AchievementsGroupController[] groupControllers;

        [Header("Colors")]
        public Color iconColorIncomplete = Color.grey;
        public Color iconColorComplete = Color.white;
        
        void Start()
        {
            var env = GaltenorEnvironment.Current;
            if(env == null)
            {
                Debug.LogError("No current environment.");
                return;
            }

            foreach(var groupController in groupControllers)
            {
                groupController.Init(env, this);
            }
        }

        /// <summary>
        /// Linear search that returns the first entry whose kind matches, or null if none does;
        /// later entries with the same kind are never reached.
        /// </summary>
        public AchievementIconKindSprites GetSprites(AchievementIconKind kind)
        {
            foreach(var spr in sprites)
            {
                if (spr.kind == kind)
                {
                    return spr;
                }
            }

            return null;
        }

        /// <summary>
        /// Hides the popup of every group except the caller, compared by reference; Hide does
        /// nothing on a popup that is not shown.
        /// </summary>
        public void WillShowPopup(AchievementsGroupController groupController)
        {
            foreach(var otherGroup in groupControllers)
            {
                if (!object.ReferenceEquals(otherGroup, groupController))
                {
                    otherGroup.HidePopup();
                }
            }
        }
    }
}
