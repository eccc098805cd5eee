// Plays the host: puts a blank placeholder bundle beside WelviRel.dll, loads the plug-in as the BepInEx
// loader would, then spawns the registered plush as the game would and uses it as its holder would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using LethalLib.Modules;
using UnityEngine;

namespace WelviRel.Example
{
    public static class Host
    {
        public static string BundlePath => Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "kuriieplush");

        // The art is missing, so the bundle is a blank placeholder: an Item whose prefab carries what the
        // game's items carry, and a clip under each name given.
        public static Item MakeBundle(params string[] clipNames)
        {
            var prefab = new GameObject("WelnefenPlush");
            prefab.AddComponent<PhysicsProp>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<Collider>();
            prefab.AddComponent<AudioSource>();
            new GameObject("ScanNode").transform.SetParent(prefab.transform);
            var item = new Item { name = "WelnefenPlushItem", spawnPrefab = prefab, grabSFX = new AudioClip { name = "grab" } };
            var assets = new Dictionary<string, Object>
            {
                ["assets/welnefen/welnefenplush.prefab"] = prefab,
                ["assets/welnefen/welnefenplushitem.asset"] = item,
            };
            foreach (string clipName in clipNames)
            {
                assets[clipName] = new AudioClip { name = Path.GetFileName(clipName) };
            }
            AssetBundle.Build(BundlePath, assets);
            return item;
        }

        // As the loader does: the [BepInPlugin] class of WelviRel.dll goes onto a new GameObject, which runs its Awake.
        public static void LoadPlugin() =>
            new GameObject("BepInEx_Manager").AddComponent(typeof(Plugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null));

        // As the game does: a copy of the registered item's prefab is spawned, started and grabbed by a player.
        public static WelnefenPlushBehaviour Spawn()
        {
            GameObject copy = Object.Instantiate(Items.scrap.Last().item.spawnPrefab, new Vector3(2f, 0f, 3f), Quaternion.identity);
            var plush = copy.GetComponent<WelnefenPlushBehaviour>();
            plush.Start();
            plush.playerHeldBy = new GameObject("Player").AddComponent<PlayerControllerB>();
            plush.playerHeldBy.gameplayCamera = new GameObject("Camera").AddComponent<Camera>();
            plush.playerHeldBy.gameplayCamera.transform.rotation = new Quaternion(0f, 0.7071f, 0f, 0.7071f);
            return plush;
        }

        private static void Main()
        {
            MakeBundle("assets/welnefen/confetti.wav");
            LoadPlugin();
            foreach (var (item, rarity, levelTypes) in Items.scrap)
            {
                System.Console.WriteLine($"LethalLib holds scrap {item.name}, rarity {rarity}, levels {levelTypes}, network prefab {NetworkPrefabs.registered.Last().name}");
            }

            WelnefenPlushBehaviour plush = Spawn();
            Press(plush, "use", 12);
            Press(plush, "use again within the cooldown", 12);
            Time.RunFrames(20);
            Press(plush, "use after the cooldown", 12);
        }

        private static void Press(WelnefenPlushBehaviour plush, string what, int frames)
        {
            System.Console.WriteLine($"--- {what} at {Time.time:F2} s");
            plush.ItemActivate(true, true);
            for (int i = 0; i < frames; i++)
            {
                Time.RunFrames(1);
                System.Console.WriteLine($"  {Time.time:F2} s: scale {plush.transform.localScale}");
            }
        }
    }
}
