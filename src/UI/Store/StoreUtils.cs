/*
 * Maps a metagame kind to the store page title and to the provider tag that selects its purchases;
 * any kind other than Spaceship or Heroes falls back to the Spaceship values.
 */
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.UI.Achievements;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.UI.Store {
    public static class StoreUtils {
        public static string GetTitle(MetagameKind kind) {
            switch (kind) {
                case MetagameKind.Spaceship:
                    return "Stardust";
                case MetagameKind.Heroes:
                    return "Heroes";
            }
            return "Stardust";
        }

        public static string GetProviderTag(MetagameKind kind) {
            switch (kind) {
                case MetagameKind.Spaceship:
                    return "Spaceship";
                case MetagameKind.Heroes:
                    return "Heroes";
            }
            return "Spaceship";
        }
    }

}
