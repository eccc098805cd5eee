/*
 * Checks the plug-in end to end through the stubs: each case builds a placeholder bundle with
 * Host.MakeBundle and loads the plug-in, then either reads what LethalLib holds or spawns the
 * plush and drives it frame by frame with Time.RunFrames. Results come from the stubs' static
 * records (Items.scrap, NetworkPrefabs.registered, AudioSource.played, ParticleSystem.played) and
 * from the console log. Those records persist between cases, so the constructor empties them, and
 * every timing is counted in 0.05 s frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;
using WelviRel.Example;
using Xunit;

// The host's state is static, as in the game, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelviRel.Tests
{
    public class PlushTests
    {
        /// <summary>
        /// xUnit builds a new instance for each case, so the static registries and shared fields an
        /// earlier case filled are cleared here; Time.time is not reset.
        /// </summary>
        public PlushTests()
        {
            Items.scrap.Clear();
            NetworkPrefabs.registered.Clear();
            AudioSource.played.Clear();
            ParticleSystem.played.Clear();
            WelnefenPlushBehaviour.confettiSound = null;
            StartOfRound.Instance = null;
        }

        /// <summary>
        /// The plug-in's log goes through Console.Out, so loading writes into a StringWriter, and
        /// finally restores the console even if the load throws.
        /// </summary>
        private static string LoadLogging()
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { Host.LoadPlugin(); } finally { Console.SetOut(console); }
            return log.ToString();
        }

        private static WelnefenPlushBehaviour LoadAndSpawn(params string[] clipNames)
        {
            Host.MakeBundle(clipNames);
            Host.LoadPlugin();
            return Host.Spawn();
        }

        [Fact]
        public void LoadRegistersThePlushAsScrap()
        {
            Item item = Host.MakeBundle("assets/welnefen/confetti.wav");
            Host.LoadPlugin();

            Assert.Equal((item, 60, Levels.LevelTypes.All), Assert.Single(Items.scrap));
            Assert.Same(item.spawnPrefab, Assert.Single(NetworkPrefabs.registered));
            // MakeBundle adds a PhysicsProp first and GetComponent returns the first match, so
            // this passes only if no GrabbableObject sits ahead of the plush after loading.
            var plush = Assert.IsType<WelnefenPlushBehaviour>(item.spawnPrefab.GetComponent<GrabbableObject>());
            Assert.True(plush.grabbable && plush.grabbableToEnemies && plush.isInFactory);
            Assert.Same(item, plush.itemProperties);
        }

        [Theory]
        [InlineData("bundle", "Failed to load asset bundle!")]
        [InlineData("item", "Failed to load WelnefenPlushItem from asset bundle!")]
        [InlineData("spawnPrefab", "Item's spawnPrefab is null!")]
        public void LoadWithoutAPartLogsItsErrorAndRegistersNothing(string missing, string error)
        {
            Item item = Host.MakeBundle();
            if (missing == "bundle") File.Delete(Host.BundlePath);
            // Rebuilding under the same path replaces the bundle with one holding an unrelated
            // asset, so the item lookup fails while the file still exists.
            if (missing == "item") AssetBundle.Build(Host.BundlePath, new() { ["assets/welnefen/notes.asset"] = new AudioClip() });
            if (missing == "spawnPrefab") item.spawnPrefab = null;

            // The log pads the level to seven characters, so Error reads as "Error  ", and the
            // source name is the plug-in's BepInPlugin name.
            Assert.Contains($"[Error  :Welnefen Plush] {error}", LoadLogging());
            Assert.Empty(Items.scrap);
            Assert.Empty(NetworkPrefabs.registered);
        }

        /// <summary>
        /// The cases fix the order: a .wav wins even when listed after an .ogg, an .mp3 is taken
        /// when no .wav exists, and with neither the field stays null and the not-found line is
        /// logged.
        /// </summary>
        [Theory]
        [InlineData(new[] { "a/confetti.ogg", "a/confetti.wav" }, "confetti.wav")]
        [InlineData(new[] { "a/music.wav", "a/confetti.mp3" }, "confetti.mp3")]
        [InlineData(new[] { "a/music.wav" }, null)]
        public void LoadPicksTheConfettiSoundWavFirst(string[] clipNames, string picked)
        {
            Host.MakeBundle(clipNames);
            string log = LoadLogging();

            Assert.Equal(picked, WelnefenPlushBehaviour.confettiSound?.name);
            Assert.Equal(picked == null, log.Contains("Confetti sound not found in bundle"));
        }

        [Fact]
        public void UsePlaysConfettiSoundAndSqueeze()
        {
            Item item = Host.MakeBundle("assets/welnefen/confetti.wav");
            // Scale 2 gives the numbers below: peak width 2.8 is 1.4 times, lowest height 1 is
            // half, and after 20 frames, 1 s, the scale is back at exactly 2.
            item.spawnPrefab.transform.localScale = new Vector3(2f, 2f, 2f);
            Host.LoadPlugin();
            WelnefenPlushBehaviour plush = Host.Spawn();

            plush.ItemActivate(true, true);
            var scales = new List<Vector3>();
            for (int i = 0; i < 20; i++)
            {
                Time.RunFrames(1);
                scales.Add(plush.transform.localScale);
            }

            Assert.Equal((plush.GetComponent<AudioSource>(), WelnefenPlushBehaviour.confettiSound), Assert.Single(AudioSource.played));
            Assert.Equal("confetti.wav", WelnefenPlushBehaviour.confettiSound.name);
            ParticleSystem confetti = Assert.Single(ParticleSystem.played);
            Assert.Equal("WelnefenConfetti", confetti.name);
            Assert.Equal(80, Assert.Single(confetti.emission.bursts).count);
            Assert.Equal(35f, confetti.shape.angle);
            Assert.Equal(0f, confetti.colorOverLifetime.color.gradient.alphaKeys.Last().alpha);
            Assert.Equal(plush.transform.position, confetti.transform.position);
            Assert.Equal(plush.playerHeldBy.gameplayCamera.transform.rotation, confetti.transform.rotation);
            Assert.Equal(2.8f, scales.Max(s => s.x), 3);
            Assert.Equal(1f, scales.Min(s => s.y), 3);
            Assert.True(scales.Max(s => s.y) > 2f, "the return overshoots");
            Assert.Equal(new Vector3(2f, 2f, 2f), plush.transform.localScale);
            // After 20 + 39 frames the clock is 2.95 s past use, short of 3 s; two more frames
            // reach 3.05 s, leaving slack for float rounding of the summed clock.
            Time.RunFrames(39);
            Assert.False(confetti.gameObject == null);
            Time.RunFrames(2);
            Assert.True(confetti.gameObject == null, "the confetti is gone after 3 s");
        }

        [Fact]
        public void UseWithinTheCooldownOrOnReleaseDoesNothing()
        {
            WelnefenPlushBehaviour plush = LoadAndSpawn("a/confetti.wav");
            plush.ItemActivate(true, true);
            // 30 frames are 1.5 s, still inside the cooldown; the release after 12 more frames
            // plays nothing since used is false, and the press at 2.1 s is past the cooldown, as
            // the count of 2 shows.
            Time.RunFrames(30);
            plush.ItemActivate(true, true);
            Time.RunFrames(12);
            plush.ItemActivate(false, false);

            Assert.Single(AudioSource.played);
            Assert.Single(ParticleSystem.played);
            plush.ItemActivate(true, true);
            Assert.Equal(2, AudioSource.played.Count);
        }

        [Fact]
        public void UseWithoutAConfettiClipPlaysTheGrabSound()
        {
            WelnefenPlushBehaviour plush = LoadAndSpawn();
            plush.ItemActivate(true, true);

            Assert.Same(plush.itemProperties.grabSFX, Assert.Single(AudioSource.played).clip);
        }

        [Fact]
        public void UseWithoutAnAudioSourceStillThrowsConfettiAndSqueezes()
        {
            Item item = Host.MakeBundle("a/confetti.wav");
            // The prefab is only marked as an asset by LoadFromFile, so here DestroyImmediate
            // removes the AudioSource without allowDestroyingAssets.
            UnityEngine.Object.DestroyImmediate(item.spawnPrefab.GetComponent<AudioSource>());
            Host.LoadPlugin();
            WelnefenPlushBehaviour plush = Host.Spawn();
            plush.ItemActivate(true, true);
            Time.RunFrames(1);

            Assert.Empty(AudioSource.played);
            Assert.Single(ParticleSystem.played);
            Assert.True(plush.transform.localScale.x > 1f, "the squeeze runs");
        }

        [Fact]
        public void UseWithTheGamesConfettiPlaysACopyOfIt()
        {
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            var gameConfetti = new GameObject("BirthdayConfetti");
            ParticleSystem original = gameConfetti.AddComponent<ParticleSystem>();
            // Duration 1 s plus the longest start lifetime 2 s plus 1 s gives 4 s, 80 frames: 78
            // frames, 3.9 s, leave the copy alive and 82 frames, 4.1 s, remove it.
            original.main.duration = 1f;
            original.main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 2f);
            gameConfetti.SetActive(false);
            gameConfetti.transform.SetParent(StartOfRound.Instance.transform);
            WelnefenPlushBehaviour plush = LoadAndSpawn();

            plush.ItemActivate(true, true);

            ParticleSystem copy = Assert.Single(ParticleSystem.played);
            Assert.Equal("BirthdayConfetti(Clone)", copy.name);
            Assert.True(copy.gameObject.activeSelf);
            Assert.Equal(plush.transform.position, copy.transform.position);
            Assert.Equal(plush.playerHeldBy.gameplayCamera.transform.rotation, copy.transform.rotation);
            Time.RunFrames(78);
            Assert.False(copy.gameObject == null);
            Time.RunFrames(4);
            Assert.True(copy.gameObject == null, "the copy is gone after duration + lifetime + 1 s");
        }
    }
}
