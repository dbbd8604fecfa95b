/*
 * Adds the red variation's burst fire and the input hiding it relies on. Each of the two
 * depth-counted contexts names one InputActionState, and the getter postfixes force IsPressed and
 * WasPerformedThisFrame to false for that instance while its context is active.
 * GrenadeRedBurstUpdatePatch starts a burst when Fire1 and Fire2 are held together, and hides
 * Fire1 from Update during the gesture, the burst and the cooldown. RedBurstController holds one
 * global burst: TryStart fires the first shot at once and each Update call fires at most one more
 * shot when it is due. Finishing the burst starts a cooldown shared by all red launchers.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// Enter may nest; a later Enter replaces the action, and only the Exit that brings the depth
    /// back to zero clears it.
    /// </summary>
    internal static class AlternateFireInputContext
    {
        internal static InputActionState SuppressedAction;
        internal static int Depth;

        internal static bool Active => Depth > 0 && SuppressedAction != null;

        internal static void Enter(InputActionState action)
        {
            SuppressedAction = action;
            Depth++;
        }

        internal static void Exit()
        {
            // The clamp keeps an unmatched Exit from driving the depth negative, which would make
            // later Enters look inactive.
            Depth = Math.Max(0, Depth - 1);
            if (Depth == 0)
            {
                SuppressedAction = null;
            }
        }
    }

    /// <summary>
    /// Kept separate from AlternateFireInputContext, so exiting one never clears the action the
    /// other is hiding.
    /// </summary>
    internal static class RedBurstInputContext
    {
        internal static int Depth;
        internal static InputActionState SuppressedAction;

        internal static bool Active => Depth > 0 && SuppressedAction != null;

        internal static void Enter(InputActionState action)
        {
            SuppressedAction = action;
            Depth++;
        }

        internal static void Exit()
        {
            Depth = Math.Max(0, Depth - 1);
            if (Depth == 0)
            {
                SuppressedAction = null;
            }
        }
    }

    [HarmonyPatch(typeof(InputActionState), nameof(InputActionState.IsPressed), MethodType.Getter)]
    internal static class AlternateFirePressedPatch
    {
        /// <summary>
        /// Compares references, so only the exact suppressed action instance is hidden and other
        /// actions read normally.
        /// </summary>
        private static void Postfix(InputActionState __instance, ref bool __result)
        {
            if ((AlternateFireInputContext.Active && __instance == AlternateFireInputContext.SuppressedAction) ||
                (RedBurstInputContext.Active && __instance == RedBurstInputContext.SuppressedAction))
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(InputActionState), nameof(InputActionState.WasPerformedThisFrame), MethodType.Getter)]
    internal static class AlternateFirePerformedPatch
    {
        /// <summary>
        /// Hides edge-triggered reads as well, so code checking for a fresh press sees none either.
        /// </summary>
        private static void Postfix(InputActionState __instance, ref bool __result)
        {
            if ((AlternateFireInputContext.Active && __instance == AlternateFireInputContext.SuppressedAction) ||
                (RedBurstInputContext.Active && __instance == RedBurstInputContext.SuppressedAction))
            {
                __result = false;
            }
        }
    }

    /// <summary>
    /// Priority.First makes this prefix run before lower-priority prefixes on Update, so Fire1 is
    /// already hidden when they run.
    /// </summary>
    [HarmonyPatch(typeof(RocketLauncher), "Update")]
    [HarmonyPriority(Priority.First)]
    internal static class GrenadeRedBurstUpdatePatch
    {
        private struct State
        {
            internal bool Suppressed;
        }

        private static void Prefix(RocketLauncher __instance, out State __state)
        {
            __state = new State();
            if (Plugin.Instance == null ||
                !Plugin.Instance.IsGrenadeModeEnabled(__instance) ||
                __instance.variation != 2 ||
                GrenadeLauncherIntegration.UsesExternalSecondary(__instance))
            {
                return;
            }

            PlayerInput input = MonoSingleton<InputManager>.Instance?.InputSource;
            if (input == null || input.Fire1 == null)
            {
                return;
            }

            bool overfireGesture = input.Fire1.IsPressed && input.Fire2 != null && input.Fire2.IsPressed;
            // Keeps Fire1 hidden after the buttons are released, for the rest of the burst and
            // throughout the cooldown.
            bool residualPrimaryBlock = RedBurstController.IsBlockingPrimary(__instance);
            if (!overfireGesture && !residualPrimaryBlock)
            {
                return;
            }

            if (overfireGesture)
            {
                // TryStart may refuse (another burst, cooldown, not ready), yet Fire1 is still
                // hidden while both buttons are held.
                RedBurstController.TryStart(__instance);
            }
            RedBurstInputContext.Enter(input.Fire1);
            __state.Suppressed = true;
        }

        /// <summary>
        /// Pairs the Exit with the Enter only when the prefix entered, even if Update throws.
        /// </summary>
        private static Exception Finalizer(State __state, Exception __exception)
        {
            if (__state.Suppressed)
            {
                RedBurstInputContext.Exit();
            }
            return __exception;
        }
    }

    internal static class RedBurstController
    {
        /// <summary>
        /// A single slot, so while any launcher is bursting no other launcher can start one.
        /// </summary>
        private static RocketLauncher activeLauncher;
        private static int shotsFired;
        /// <summary>
        /// -1 means no shot is scheduled.
        /// </summary>
        private static float nextShotAt = -1f;
        private static float cooldownReadyAt;
        private static float cooldownStartedAt;

        internal static bool IsBlockingPrimary(RocketLauncher launcher)
        {
            // True for the launcher that is bursting, and for any red launcher during the shared
            // cooldown.
            return (launcher != null && launcher == activeLauncher) ||
                (launcher != null &&
                launcher.variation == 2 &&
                !CooldownRules.NoWeaponCooldown &&
                Time.time < cooldownReadyAt);
        }

        internal static void TryStart(RocketLauncher launcher)
        {
            if (launcher == null ||
                launcher.variation != 2 ||
                activeLauncher != null ||
                (!CooldownRules.NoWeaponCooldown && Time.time < cooldownReadyAt))
            {
                return;
            }

            // A further readiness check from RocketCooldownSync must also pass before the burst
            // state is taken.
            if (!RocketCooldownSync.Ready(launcher))
            {
                return;
            }

            activeLauncher = launcher;
            shotsFired = 0;
            // Due now, so the FireDueShots call below fires the first shot in the same frame.
            nextShotAt = Time.time;
            FireDueShots();
        }

        internal static void Update()
        {
            if (activeLauncher == null)
            {
                return;
            }

            // An interrupted burst still goes through FinishBurst, so the cooldown starts anyway.
            if (!activeLauncher.gameObject.activeInHierarchy ||
                Plugin.Instance == null ||
                !Plugin.Instance.IsGrenadeModeEnabled(activeLauncher) ||
                activeLauncher.variation != 2)
            {
                FinishBurst();
                return;
            }

            FireDueShots();
        }

        private static void FireDueShots()
        {
            // At most one shot per call: if the interval is shorter than a frame, shots come one
            // per frame and the burst runs longer than its set duration.
            if (activeLauncher == null ||
                Time.time + 0.0001f < nextShotAt)
            {
                return;
            }

            int burstCount = PluginSettings.RedBurstShotCount;

            // Tags projectiles spawned during Shoot as RedBurst; the finally makes sure the tag is
            // cleared even if Shoot throws.
            GrenadeSpawnContext.Enter(GrenadeProjectileProfile.RedBurst);
            try
            {
                activeLauncher.Shoot();
            }
            finally
            {
                GrenadeSpawnContext.Exit();
            }

            shotsFired++;
            // A count of 0 or 1 ends the burst after this first shot.
            if (shotsFired >= burstCount)
            {
                FinishBurst();
                return;
            }

            // The shots span the set duration: 5 shots over 0.8 s give a 0.2 s interval, with
            // shots at 0, 0.2, 0.4, 0.6 and 0.8 s. The count guard avoids dividing by zero.
            float interval = burstCount <= 1 ? 0f : Mathf.Max(0f, PluginSettings.RedBurstDuration) / (burstCount - 1);
            nextShotAt = Time.time + interval;
        }

        private static void FinishBurst()
        {
            // With no-cooldown on, the cooldown times are left as they were.
            if (activeLauncher != null && !CooldownRules.NoWeaponCooldown)
            {
                cooldownStartedAt = Time.time;
                cooldownReadyAt = Time.time + Mathf.Max(0f, PluginSettings.RedBurstCooldown);
            }

            activeLauncher = null;
            shotsFired = 0;
            nextShotAt = -1f;
        }

        /// <summary>
        /// Example: a 4 s cooldown with 1 s left gives 1 - 0.25 = 0.75. The 0.01 floor keeps a zero
        /// setting from dividing by zero.
        /// </summary>
        internal static float CooldownProgress =>
            CooldownRules.NoWeaponCooldown || Time.time >= cooldownReadyAt
                ? 1f
                : 1f - Mathf.Clamp01((cooldownReadyAt - Time.time) /
                    Mathf.Max(0.01f, PluginSettings.RedBurstCooldown));

        internal static bool IsCoolingDown => !CooldownRules.NoWeaponCooldown && Time.time < cooldownReadyAt;
        internal static float CooldownStartedAt => cooldownStartedAt;

        /// <summary>
        /// Drops any burst in progress without starting a cooldown, and clears the cooldown too.
        /// </summary>
        internal static void Reset()
        {
            activeLauncher = null;
            shotsFired = 0;
            nextShotAt = -1f;
            cooldownReadyAt = 0f;
            cooldownStartedAt = 0f;
        }
    }
}
