/*
 * A grabbable physics prop that, when its holder activates it, plays a confetti burst, a sound and
 * a squash-and-stretch animation on every client. Activation is rate-limited locally to once per
 * two seconds, then goes through a server RPC that any client may call and a client RPC that runs
 * the effects everywhere. The confetti is first copied from a particle effect found by reflection
 * on StartOfRound; if none is found, a particle system is built in code. The sound uses the static
 * clip the plugin loads from its bundle, else the item's grab sound. Start records the scale the
 * animation returns to.
 */
using System.Collections;
using UnityEngine;

namespace WelviRel
{
    public class WelnefenPlushBehaviour : PhysicsProp
    {
        private AudioSource audioSource;
        /// <summary>
        /// Starting far in the past lets the first activation pass the cooldown check at once,
        /// since Time.time &gt;= -997 holds from the start.
        /// </summary>
        private float lastUseTime = -999f;
        private const float COOLDOWN = 2f;

        // For squeeze animation
        private Transform meshTransform;
        private Vector3 meshOriginalScale;
        private Coroutine squeezeCoroutine;

        // The confetti sound loaded from the asset bundle
        public static AudioClip confettiSound;

        public override void Start()
        {
            base.Start();
            this.audioSource = GetComponent<AudioSource>();

            // The whole object's transform is scaled, not a child mesh, so the squeeze moves every
            // child with it.
            meshTransform = transform;
            meshOriginalScale = meshTransform.localScale;
            Debug.Log($"[WelnefenPlush] Start - meshTransform: {meshTransform.name}, originalScale: {meshOriginalScale}");
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);

            // The cooldown is kept per client and per instance. For example, a use at 5.0 s blocks
            // further uses until Time.time reaches 7.0 s; a button release (buttonDown false)
            // never triggers.
            if (buttonDown && Time.time >= lastUseTime + COOLDOWN)
            {
                lastUseTime = Time.time;
                PlayEffectsServerRpc();
            }
        }

        /// <summary>
        /// RequireOwnership = false lets a client that does not own the network object ask the
        /// server; the server then broadcasts the client RPC, so the host and all clients run the
        /// effects, the caller included.
        /// </summary>
        [Unity.Netcode.ServerRpc(RequireOwnership = false)]
        private void PlayEffectsServerRpc()
        {
            PlayEffectsClientRpc();
        }

        [Unity.Netcode.ClientRpc]
        private void PlayEffectsClientRpc()
        {
            PlayConfetti();
            PlaySound();
            PlaySqueezeAnimation();
        }

        private void PlaySqueezeAnimation()
        {
            Debug.Log($"[WelnefenPlush] PlaySqueezeAnimation called, meshTransform null? {meshTransform == null}");

            // Start sets meshTransform, so a client RPC that arrives before Start has run skips
            // the animation.
            if (meshTransform == null) return;

            // Stop any existing animation
            if (squeezeCoroutine != null)
            {
                StopCoroutine(squeezeCoroutine);
                // Stopping mid-animation leaves the scale partway through the squeeze, so it is
                // reset first and the new squeeze starts from the true original size.
                meshTransform.localScale = meshOriginalScale;
            }

            Debug.Log($"[WelnefenPlush] Starting squeeze coroutine, originalScale: {meshOriginalScale}");
            // Start new squeeze animation
            squeezeCoroutine = StartCoroutine(SqueezeAnimationCoroutine());
        }

        private IEnumerator SqueezeAnimationCoroutine()
        {
            Debug.Log("[WelnefenPlush] SqueezeAnimationCoroutine started!");
            float squeezeDuration = 0.15f;
            float returnDuration = 0.4f;

            // Squeeze values - wide and short with bounce
            Vector3 squeezedScale = new Vector3(
                meshOriginalScale.x * 1.4f,   // 40% wider
                meshOriginalScale.y * 0.5f,   // 50% shorter (squished down)
                meshOriginalScale.z * 1.4f    // 40% wider
            );

            // Quick squeeze down
            Debug.Log($"[WelnefenPlush] Squeezing from {meshOriginalScale} to {squeezedScale}");
            float elapsed = 0f;
            // On the last frame t can exceed 1, but Lerp clamps it, so the scale ends exactly on
            // squeezedScale. At 60 fps this phase takes about nine frames.
            while (elapsed < squeezeDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / squeezeDuration;
                meshTransform.localScale = Vector3.Lerp(meshOriginalScale, squeezedScale, t);
                yield return null;
            }

            // Bouncy return with overshoot
            elapsed = 0f;
            while (elapsed < returnDuration)
            {
                elapsed += Time.deltaTime;
                // Worked values: bounceT is 1 at t = 0.25 and t = 0.75, so the size is back to
                // normal 0.1 s and 0.3 s into the return. At t = 0.5 it is 1.25, which makes the
                // height 0.5 + 0.5 × 1.25 = 1.125 times the original and the width 1.4 − 0.4 ×
                // 1.25 = 0.9 times.
                float t = elapsed / returnDuration;

                // Bounce ease out with overshoot
                float bounceT = 1f - Mathf.Cos(t * Mathf.PI * 2f) * Mathf.Pow(1f - t, 2f);
                // bounceT is 0 at t=0 and 1 at t=1; at t=0.5 it is 1 - cos(pi)*0.25 = 1.25, so the
                // scale overshoots past the original size before settling. Lerp would clamp bounceT to 1
                // and lose the overshoot, so the unclamped form is used.
                meshTransform.localScale = Vector3.LerpUnclamped(squeezedScale, meshOriginalScale, bounceT);
                yield return null;
            }

            // The last frame's t can pass 1 and leave bounceT slightly below 1, so the exact
            // original scale is set here. Clearing the handle stops PlaySqueezeAnimation from
            // later stopping a coroutine that has already ended.
            meshTransform.localScale = meshOriginalScale;
            squeezeCoroutine = null;
        }

        private void PlaySound()
        {
            // Without an AudioSource on the object, every activation is silent.
            if (this.audioSource == null) return;

            // Priority 1: Use confetti sound from the asset bundle
            if (confettiSound != null)
            {
                // PlayOneShot overlaps with whatever the source is already playing instead of
                // replacing its clip.
                audioSource.PlayOneShot(confettiSound);
                return;
            }

            // Priority 2: Use item's grab sound as fallback
            if (this.itemProperties != null && this.itemProperties.grabSFX != null)
            {
                audioSource.PlayOneShot(this.itemProperties.grabSFX);
            }
        }

        private void PlayConfetti()
        {
            // FIRST: Try to find the game's own confetti effect
            if (TryUseGameConfetti())
                return;

            // FALLBACK: Create custom confetti
            CreateCustomConfetti();
        }

        /// <summary>
        /// Tries to find and use a confetti effect held by StartOfRound.
        /// </summary>
        private bool TryUseGameConfetti()
        {
            try
            {
                // Method 1: Look for confetti fields on StartOfRound
                StartOfRound round = StartOfRound.Instance;
                if (round != null)
                {
                    // Look for common confetti field names
                    var allFields = typeof(StartOfRound).GetFields(
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance
                    );

                    // The first field whose name matches and that holds a usable effect wins.
                    // GetFields does not promise any order, so if several fields match, which one
                    // is chosen is not fixed.
                    foreach (var field in allFields)
                    {
                        string fieldName = field.Name.ToLower();
                        if (fieldName.Contains("confetti") || fieldName.Contains("birthday"))
                        {
                            // A field of another type, or one holding null, fails both casts
                            // below, and the loop moves on.
                            object value = field.GetValue(round);

                            // Check if it's a ParticleSystem or GameObject
                            ParticleSystem confetti = value as ParticleSystem;
                            if (confetti != null)
                            {
                                Debug.Log($"[WelnefenPlush] Found game confetti: {field.Name}");
                                SpawnConfettiFromPrefab(confetti.gameObject);
                                return true;
                            }

                            GameObject confettiObj = value as GameObject;
                            if (confettiObj != null)
                            {
                                if (confettiObj.GetComponent<ParticleSystem>() != null)
                                {
                                    Debug.Log($"[WelnefenPlush] Found game confetti GO: {field.Name}");
                                    SpawnConfettiFromPrefab(confettiObj);
                                    return true;
                                }
                            }
                        }
                    }

                    // Method 2: Search for objects with "confetti" in name
                    foreach (Transform child in round.transform)
                    {
                        if (child.name.ToLower().Contains("confetti"))
                        {
                            var ps = child.GetComponent<ParticleSystem>();
                            if (ps != null)
                            {
                                Debug.Log($"[WelnefenPlush] Found confetti child: {child.name}");
                                SpawnConfettiFromPrefab(child.gameObject);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[WelnefenPlush] Could not find game confetti: {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Spawns a copy of the game's confetti prefab at the plush location
        /// </summary>
        private void SpawnConfettiFromPrefab(GameObject confettiPrefab)
        {
            Vector3 pos = transform.position;
            Quaternion rot = Quaternion.identity;

            // Align confetti with the holder's view
            if (playerHeldBy != null && playerHeldBy.gameplayCamera != null)
            {
                // A cone shape emits along its local Z axis, so copying the camera's rotation aims
                // the burst where the holder is looking.
                rot = playerHeldBy.gameplayCamera.transform.rotation;
            }

            // Spawn the confetti effect
            GameObject confettiObj = Instantiate(confettiPrefab, pos, rot);
            // The copied effect may be inactive in the scene, and a copy keeps that state, so it
            // is activated explicitly.
            confettiObj.SetActive(true);

            // Get particle system and play
            ParticleSystem ps = confettiObj.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
                // Destroy after particles finish
                Destroy(confettiObj, ps.main.duration + ps.main.startLifetime.constantMax + 1f);
            }
            else
            {
                Destroy(confettiObj, 3f);
            }
        }

        /// <summary>
        /// Creates a custom confetti particle effect as a fallback
        /// </summary>
        private void CreateCustomConfetti()
        {
            // Create confetti particle system
            GameObject confettiObj = new GameObject("WelnefenConfetti");
            confettiObj.transform.position = transform.position;

            // Align confetti with the holder's view
            if (playerHeldBy != null && playerHeldBy.gameplayCamera != null)
            {
                confettiObj.transform.rotation = playerHeldBy.gameplayCamera.transform.rotation;
            }
            else
            {
                confettiObj.transform.rotation = transform.rotation;
            }

            ParticleSystem ps = confettiObj.AddComponent<ParticleSystem>();
            // A new particle system may already be playing, and Unity rejects changing the
            // duration while it plays, so it is stopped and cleared before it is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.duration = 0.3f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.5f, 2.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(4f, 7f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.08f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.gravityModifier = 0.4f;
            main.maxParticles = 150;
            main.loop = false;
            // In world space, particles stay where they were emitted even if the plush moves on.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startSize3D = true;
            main.startSizeX = new ParticleSystem.MinMaxCurve(0.02f, 0.05f);
            main.startSizeY = new ParticleSystem.MinMaxCurve(0.06f, 0.12f);
            main.startSizeZ = new ParticleSystem.MinMaxCurve(0.01f, 0.02f);

            // Random colors for each particle
            Color[] colors = {
                new Color(1f, 0.3f, 0.5f),   // Pink
                new Color(1f, 0.85f, 0.2f),  // Gold
                new Color(0.3f, 1f, 0.4f),   // Green
                new Color(0.7f, 0.4f, 1f),   // Purple
                new Color(1f, 0.5f, 0.2f),   // Orange
                new Color(0.4f, 0.7f, 1f),   // Blue
                new Color(1f, 0.4f, 0.4f),   // Red
                Color.white
            };
            // Two palette entries are picked once per burst (Random.Range with int bounds excludes
            // the upper bound, so indices 0–7 cover all eight), and each particle takes a colour
            // between them; both picks can be the same entry.
            main.startColor = new ParticleSystem.MinMaxGradient(
                colors[Random.Range(0, colors.Length)],
                colors[Random.Range(0, colors.Length)]
            );

            // Emission - single burst
            var emission = ps.emission;
            // Without zeroing the rate, the system would also emit continuously; only the single
            // 80-particle burst at time 0 is wanted, which stays under the 150-particle cap.
            emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[]
            {
                new ParticleSystem.Burst(0f, 80)
            });

            // Shape - tight cone
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 35f;  // Tight cone
            shape.radius = 0.15f;

            // Rotation for wobbly confetti
            var rotLifetime = ps.rotationOverLifetime;
            rotLifetime.enabled = true;
            // Rotation values here are in radians per second, so each flake spins at up to half a
            // turn per second either way.
            rotLifetime.z = new ParticleSystem.MinMaxCurve(-Mathf.PI, Mathf.PI);

            // Simple renderer
            var renderer = confettiObj.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;

            // Each shader name is tried in turn, and the first one found is used; if none exists,
            // the renderer's material is left unchanged.
            Shader particleShader = Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply")
                                 ?? Shader.Find("Particles/Standard Unlit")
                                 ?? Shader.Find("Sprites/Default")
                                 ?? Shader.Find("Unlit/Color");

            if (particleShader != null)
            {
                // The material is not part of the object, so it is destroyed along with it.
                Material confettiMaterial = new Material(particleShader);
                renderer.material = confettiMaterial;
                Destroy(confettiMaterial, 3f);
            }

            // Fade out over lifetime
            var colorLifetime = ps.colorOverLifetime;
            // The gradient keeps each particle's colour and only fades alpha from 1 to 0 over its
            // lifetime.
            colorLifetime.enabled = true;
            Gradient grad = new Gradient();
            grad.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorLifetime.color = grad;

            ps.Play();
            // The longest start lifetime is 2.5 s after a burst at time 0, so destroying the
            // object at 3 s removes it after the last flake has faded.
            Destroy(confettiObj, 3f);
        }
    }
}
