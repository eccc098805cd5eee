// Stand-in for LethalLib, the library that hands items to the game: it keeps what was registered, so the
// host can read it and spawn the item.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class Utilities
    {
        // The game's audio mixer groups are not here, so there is nothing to point the prefab's audio at.
        public static void FixMixerGroups(GameObject prefab) { }
    }

    public static class NetworkPrefabs
    {
        public static readonly List<GameObject> registered = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab) => registered.Add(prefab);
    }

    public static class Items
    {
        public static readonly List<(Item item, int rarity, Levels.LevelTypes levelTypes)> scrap =
            new List<(Item, int, Levels.LevelTypes)>();

        public static void RegisterScrap(Item item, int rarity, Levels.LevelTypes levelFlags) => scrap.Add((item, rarity, levelFlags));
    }

    public static class Levels
    {
        [Flags]
        public enum LevelTypes { None = 0, All = ~0 }
    }
}
