/*
 * Wraps RocketLauncher.Update for variations 0 and 1 when grenade mode is on and no external
 * secondary owns the weapon. The prefix records the Fire2 state into a per-call State and saves
 * the native charge fields of WeaponCharges. It then swaps in this mod's cooldown values and
 * enters AlternateFireInputContext, so native Update reads Fire2 as unpressed. The postfix drives
 * the timer dial from the mod's cooldown progress, restores the saved charges and fires the mod's
 * alternate shot if Fire2 was held. The finalizer restores the charges again and leaves the input
 * context, even when Update throws.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GrenadeLauncherMod
{
    [HarmonyPatch(typeof(RocketLauncher), "Update")]
    internal static class GrenadeAlternateUpdatePatch
    {
        /// <summary>
        /// Cached accessors for the launcher's private timer fields, so each frame reads them per
        /// instance without a reflection lookup.
        /// </summary>
        private static readonly AccessTools.FieldRef<RocketLauncher, Image> TimerMeter =
            AccessTools.FieldRefAccess<RocketLauncher, Image>("timerMeter");
        private static readonly AccessTools.FieldRef<RocketLauncher, RectTransform> TimerArm =
            AccessTools.FieldRefAccess<RocketLauncher, RectTransform>("timerArm");
        private static readonly AccessTools.FieldRef<RocketLauncher, AudioSource> TimerWindupSound =
            AccessTools.FieldRefAccess<RocketLauncher, AudioSource>("timerWindupSound");
        /// <summary>
        /// Last blue progress per launcher, keyed by instance ID, so each launcher detects its own
        /// quarter crossings; a launcher with no entry plays nothing on its first call.
        /// </summary>
        private static readonly Dictionary<int, float> blueLastProgress = new Dictionary<int, float>();

        /// <summary>
        /// Harmony passes this from Prefix to Postfix and Finalizer; the all-default value means
        /// the prefix bailed out and the native state was left untouched.
        /// </summary>
        private struct State
        {
            internal bool Active;
            internal bool AltHeld;
            internal bool AltPressedThisFrame;
            internal WeaponCharges Charges;
            internal float RocketCannonballCharge;
            internal float RocketFreezeTime;
            internal bool RocketFrozen;
            /// <summary>
            /// Set only after the originals are copied, so a restore never writes default zeros
            /// into WeaponCharges.
            /// </summary>
            internal bool TemporarilyOverrodeNativeAltState;
        }

        private static void Prefix(RocketLauncher __instance, out State __state)
        {
            __state = new State();
            // Variation 2 and externally handled launchers fall through with Active false; Postfix
            // still syncs the dial for variation 2.
            if (Plugin.Instance == null ||
                !Plugin.Instance.IsGrenadeModeEnabled(__instance) ||
                (__instance.variation != 0 && __instance.variation != 1) ||
                GrenadeLauncherIntegration.UsesExternalSecondary(__instance))
            {
                return;
            }

            PlayerInput input = MonoSingleton<InputManager>.Instance?.InputSource;
            if (input == null || input.Fire2 == null)
            {
                return;
            }

            __state.Active = true;
            // Read before Enter below, because once the context is active the patched getters
            // report Fire2 as false.
            __state.AltHeld = input.Fire2.IsPressed;
            __state.AltPressedThisFrame = input.Fire2.WasPerformedThisFrame;
            WeaponCharges charges = MonoSingleton<WeaponCharges>.Instance;
            if (charges != null)
            {
                __state.Charges = charges;
                __state.RocketCannonballCharge = charges.rocketCannonballCharge;
                __state.RocketFreezeTime = charges.rocketFreezeTime;
                __state.RocketFrozen = charges.rocketFrozen;
                __state.TemporarilyOverrodeNativeAltState = true;

                if (__instance.variation == 1)
                {
                    // For this call, native Update sees the mod's green cooldown progress in place
                    // of its own cannonball charge.
                    charges.rocketCannonballCharge = AlternateFireController.GreenCooldownProgress;
                }
                else if (__instance.variation == 0)
                {
                    // For this call, native Update runs with freeze cleared; the real values come
                    // back in RestoreNativeAltState.
                    charges.rocketFrozen = false;
                    charges.rocketFreezeTime = 0f;
                }
            }

            // Every path that reaches here has set Active, which is what makes the Finalizer call
            // the matching Exit.
            AlternateFireInputContext.Enter(input.Fire2);
        }

        private static void Postfix(RocketLauncher __instance, State __state)
        {
            if (__state.Active)
            {
                Image cooldownDial = TimerMeter(__instance);
                if (cooldownDial != null)
                {
                    if (__instance.variation == 0)
                    {
                        float blueProgress = AlternateFireController.BlueCooldownProgress;
                        cooldownDial.fillAmount = blueProgress;

                        RectTransform arm = TimerArm(__instance);
                        if (arm != null)
                        {
                            // A full turn per cooldown, clockwise about z: progress 0.25 gives -90
                            // degrees.
                            arm.localRotation = Quaternion.Euler(Vector3.forward * (-360f * blueProgress));
                        }

                        PlayBlueMilestoneSounds(__instance, blueProgress);
                    }
                    else if (__instance.variation == 1)
                    {
                        cooldownDial.fillAmount = AlternateFireController.GreenCooldownProgress;
                    }

                    WeaponVisualRuntime.SyncCooldownDial(__instance, cooldownDial, TimerArm(__instance));
                }
            }
            else if (Plugin.Instance != null &&
                Plugin.Instance.IsGrenadeModeEnabled(__instance) &&
                __instance.variation == 2 &&
                !GrenadeLauncherIntegration.UsesExternalSecondary(__instance))
            {
                // Red variation in grenade mode gets no charge override, only the dial sync.
                Image cooldownDial = TimerMeter(__instance);
                if (cooldownDial != null)
                {
                    WeaponVisualRuntime.SyncCooldownDial(__instance, cooldownDial, TimerArm(__instance));
                }
            }

            // The native fields are restored before TryFire, so the alternate shot runs against
            // the real values.
            RestoreNativeAltState(__state);

            if (__state.Active && __state.AltHeld)
            {
                // Runs while the input context is still entered, since Exit happens in Finalizer,
                // so the held and pressed flags must come from State.
                AlternateFireController.TryFire(__instance, __state.AltPressedThisFrame);
            }
        }

        /// <summary>
        /// Runs after Postfix and also when Update or Postfix throws; a second restore rewrites the
        /// same saved values, and returning the exception rethrows it unchanged.
        /// </summary>
        private static System.Exception Finalizer(State __state, System.Exception __exception)
        {
            RestoreNativeAltState(__state);
            if (__state.Active)
            {
                AlternateFireInputContext.Exit();
            }
            return __exception;
        }

        private static void RestoreNativeAltState(State state)
        {
            if (!state.TemporarilyOverrodeNativeAltState || state.Charges == null)
            {
                return;
            }

            state.Charges.rocketCannonballCharge = state.RocketCannonballCharge;
            state.Charges.rocketFreezeTime = state.RocketFreezeTime;
            state.Charges.rocketFrozen = state.RocketFrozen;
        }

        private static void PlayBlueMilestoneSounds(RocketLauncher launcher, float progress)
        {
            int id = launcher.GetInstanceID();
            if (!blueLastProgress.TryGetValue(id, out float previous))
            {
                previous = progress;
            }

            // A drop larger than 0.001 means the cooldown restarted, so the baseline resets and
            // the reset itself makes no sound.
            if (progress + 0.001f < previous)
            {
                previous = progress;
            }

            // Progress maps to quarter steps 0 to 4; the 0.001 lets a value just under a boundary
            // count. For example, a previous value of 0.2 (step 0) and a current value of 0.55
            // (step 2) spawn two clones at pitch 0.7 and 0.8.
            int previousStep = Mathf.Clamp(Mathf.FloorToInt(previous * 4f + 0.001f), 0, 4);
            int currentStep = Mathf.Clamp(Mathf.FloorToInt(progress * 4f + 0.001f), 0, 4);
            if (currentStep > previousStep)
            {
                AudioSource sound = TimerWindupSound(launcher);
                for (int step = previousStep + 1; step <= currentStep; step++)
                {
                    if (sound == null)
                    {
                        break;
                    }
                    // Each crossed step gets its own clone of the windup source, and the pitch
                    // rises 0.1 per step.
                    AudioSource player = Object.Instantiate(sound);
                    player.pitch = 0.6f + step * 0.1f;
                }
            }
            blueLastProgress[id] = progress;
        }

        /// <summary>
        /// Forgets all launchers, so each one's next call reseeds without a sound.
        /// </summary>
        internal static void ResetAudioTracking()
        {
            blueLastProgress.Clear();
        }
    }
}
