/*
 * Runs once when BepInEx loads the plugin. It opens an asset bundle that sits next to the plugin
 * DLL, picks the first Item asset in it, and replaces the grab component on that item's spawn
 * prefab with WelnefenPlushBehaviour. It then looks in the same bundle for a confetti audio clip
 * and stores it in the behaviour's static field, so every spawned plush shares one clip. The
 * prefab is handed to LethalLib as a network prefab and as scrap only after all of these changes,
 * so spawned copies carry the new behaviour. A missing bundle, item or spawn prefab logs an error
 * and returns before anything is registered.
 */
using BepInEx;
using LethalLib.Modules;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace WelviRel
{
    /// <summary>
    /// The hard dependency makes BepInEx skip this plugin when LethalLib is not loaded, since Awake
    /// calls into LethalLib's modules.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.welnefen.plushmod";
        public const string ModName = "Welnefen Plush";
        public const string ModVersion = "1.0.0";

        private void Awake()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // The bundle file is expected in the same folder as this DLL, so the path is built
            // from the assembly's own location rather than the game's working directory.
            string bundlePath = Path.Combine(Path.GetDirectoryName(assemblyLocation), "kuriieplush");

            AssetBundle assets = AssetBundle.LoadFromFile(bundlePath);

            // LoadFromFile gives null when the file is missing or cannot be read; nothing is
            // registered in that case.
            if (assets == null)
            {
                Logger.LogError("Failed to load asset bundle!");
                return;
            }

            // List all assets in bundle to find the correct path
            Logger.LogInfo("=== ASSETS IN BUNDLE ===");
            foreach (string path in assets.GetAllAssetNames())
            {
                Logger.LogInfo($"  {path}");
            }
            Logger.LogInfo("=== END ASSETS ===");

            // Find the Item asset - look for it in the bundle
            Item WelnefenItem = null;
            // LoadAsset<Item> gives null for an .asset file that is not an Item, so those are
            // skipped; if the bundle holds several Items, the first one listed wins.
            foreach (string path in assets.GetAllAssetNames())
            {
                if (path.EndsWith(".asset"))
                {
                    Item item = assets.LoadAsset<Item>(path);
                    if (item != null)
                    {
                        Logger.LogInfo($"Found Item at: {path}");
                        WelnefenItem = item;
                        break;
                    }
                }
            }

            if (WelnefenItem == null)
            {
                Logger.LogError("Failed to load WelnefenPlushItem from asset bundle!");
                return;
            }

            // The behaviour has to live on the spawn prefab, so an item without one cannot be set
            // up.
            if (WelnefenItem.spawnPrefab == null)
            {
                Logger.LogError("Item's spawnPrefab is null!");
                return;
            }

            // Add WelnefenPlushBehaviour to the prefab
            GameObject prefab = WelnefenItem.spawnPrefab;

            // Remove any existing GrabbableObject component first
            var existingGrabbable = prefab.GetComponent<GrabbableObject>();
            // Only one grab component is wanted on the prefab, because the plush behaviour derives
            // from the game's grab type itself.
            if (existingGrabbable != null)
            {
                Logger.LogInfo($"Removing existing {existingGrabbable.GetType().Name} component (will add WelnefenPlushBehaviour instead)");
                // DestroyImmediate is needed because plain Destroy is deferred, so the old grab
                // component would still exist when the prefab is registered. The prefab is a bundle
                // asset, and the engine destroys part of an asset only when that is allowed.
                Object.DestroyImmediate(existingGrabbable, true);
            }

            // Add our custom behaviour
            WelnefenPlushBehaviour plushBehaviour = prefab.AddComponent<WelnefenPlushBehaviour>();
            // A component added at runtime starts with default field values, so the flags and the
            // link back to its Item are filled in here.
            plushBehaviour.grabbable = true;
            plushBehaviour.grabbableToEnemies = true;
            plushBehaviour.isInFactory = true;
            plushBehaviour.itemProperties = WelnefenItem;

            // Set it back to the item
            WelnefenItem.spawnPrefab = prefab;

            // Comprehensive diagnostic logging
            Logger.LogInfo("=== WELNEFEN PLUSH SETUP ===");
            Logger.LogInfo($"Prefab: {prefab.name}");
            Logger.LogInfo($"Layer: {prefab.layer} ({LayerMask.LayerToName(prefab.layer)})");
            Logger.LogInfo($"Tag: {prefab.tag}");
            Logger.LogInfo($"WelnefenPlushBehaviour added: grabbable={plushBehaviour.grabbable}, isInFactory={plushBehaviour.isInFactory}");

            // The checks below only log; a missing Rigidbody or Collider gives a warning, but
            // setup still continues.
            Rigidbody rb = prefab.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Logger.LogInfo($"Rigidbody: useGravity={rb.useGravity}, isKinematic={rb.isKinematic}, constraints={rb.constraints}");
            }
            else
            {
                Logger.LogWarning("No Rigidbody found!");
            }

            Collider col = prefab.GetComponent<Collider>();
            if (col != null)
            {
                Logger.LogInfo($"Collider: {col.GetType().Name}, isTrigger={col.isTrigger}, enabled={col.enabled}");
            }
            else
            {
                Logger.LogWarning("No Collider found!");
            }

            // Check children
            Transform scanNode = prefab.transform.Find("ScanNode");
            if (scanNode != null)
            {
                Logger.LogInfo($"ScanNode: layer={scanNode.gameObject.layer} ({LayerMask.LayerToName(scanNode.gameObject.layer)})");
            }

            Logger.LogInfo("=== END SETUP ===");

            // Load confetti sound from asset bundle
            foreach (string path in assets.GetAllAssetNames())
            {
                // WAV clips are tried first. Because the clip is stored in a static field, the
                // first match is used by every plush instance.
                if (path.ToLower().Contains("confetti") && path.EndsWith(".wav"))
                {
                    AudioClip sound = assets.LoadAsset<AudioClip>(path);
                    if (sound != null)
                    {
                        WelnefenPlushBehaviour.confettiSound = sound;
                        Logger.LogInfo($"Loaded confetti sound: {path}");
                        break;
                    }
                }
            }

            // Also try loading from mp3/ogg format
            if (WelnefenPlushBehaviour.confettiSound == null)
            {
                // This second pass runs only when no WAV matched, and accepts MP3 or OGG clips
                // whose path contains "confetti".
                foreach (string path in assets.GetAllAssetNames())
                {
                    if (path.ToLower().Contains("confetti"))
                    {
                        if (path.EndsWith(".mp3") || path.EndsWith(".ogg"))
                        {
                            AudioClip sound = assets.LoadAsset<AudioClip>(path);
                            if (sound != null)
                            {
                                WelnefenPlushBehaviour.confettiSound = sound;
                                Logger.LogInfo($"Loaded confetti sound: {path}");
                                break;
                            }
                        }
                    }
                }
            }

            if (WelnefenPlushBehaviour.confettiSound == null)
            {
                // A null clip is allowed; PlaySound in the behaviour then uses the item's grab
                // sound.
                Logger.LogWarning("Confetti sound not found in bundle, will use grab sound as fallback");
            }

            // Register with LethalLib
            Utilities.FixMixerGroups(prefab);
            NetworkPrefabs.RegisterNetworkPrefab(prefab);
            // The item is added as scrap on every level type, with 60 passed as its rarity value.
            Items.RegisterScrap(WelnefenItem, 60, LethalLib.Modules.Levels.LevelTypes.All);

            Logger.LogInfo("WelviRel loaded!");
        }
    }

    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "WelviRel";
        public const string PLUGIN_NAME = "WelviRel";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
