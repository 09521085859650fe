/*
 * Loads a sprite from Resources: either a standalone sprite named after the icon, or one sprite
 * picked by name from a sprite sheet. A null or empty icon gives null.
 */
using UnityEngine;

namespace Galtenor.Engine
{
    namespace Tools
    {
        public static class SpriteLoader
        {
            public static UnityEngine.Sprite LoadIcon(string resourcesFolder, string spritesheet, string icon)
            {
                if (string.IsNullOrEmpty(icon))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(spritesheet))
                {
                    return Resources.Load<Sprite>(string.Format("{0}/{1}", resourcesFolder, icon));
                }
                else
                {
                    var sprites = Resources.LoadAll<Sprite>(string.Format("{0}/{1}", resourcesFolder, spritesheet));
                    // Returns null when no sprite in the sheet has that name.
                    return System.Array.Find(sprites, spr => spr.name == icon);
                }
            }
        }
    }
}
