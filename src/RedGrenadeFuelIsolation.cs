/*
 * Gives the red variation in grenade mode its own napalm fuel, apart from the shared
 * WeaponCharges.rocketNapalmFuel. Around both Update and ShootNapalm, a prefix saves the native
 * fuel and writes in the mod's refreshed fuel. The finalizer then takes whatever value the native
 * code left as the new mod fuel and puts the native value back. Between calls the mod fuel refills
 * over time, and it stays full when no-cooldown is on.
 */
using HarmonyLib;
using UnityEngine;

namespace GrenadeLauncherMod
{
    internal static class RedGrenadeFuelIsolation
    {
        /// <summary>
        /// Fraction of a full tank per second, so an empty tank refills in 8 s.
        /// </summary>
        private const float RechargePerSecond = 0.125f;

        /// <summary>
        /// -1 means the refill has not been timed yet.
        /// </summary>
        private static float fuel = 1f;
        private static float lastUpdateAt = -1f;

        internal static float Current
        {
            get
            {
                Refresh();
                return fuel;
            }
        }

        /// <summary>
        /// Values outside 0 to 1 are clamped, and the timer restarts so refill counts from this
        /// moment.
        /// </summary>
        internal static void Capture(float borrowedFuel)
        {
            fuel = CooldownRules.NoWeaponCooldown ? 1f : Mathf.Clamp01(borrowedFuel);
            lastUpdateAt = Time.time;
        }

        internal static void Refresh()
        {
            float now = Time.time;
            // On first use, or if the stored time is ahead of now, timing restarts with no refill
            // credited.
            if (lastUpdateAt < 0f || now < lastUpdateAt)
            {
                lastUpdateAt = now;
            }

            if (CooldownRules.NoWeaponCooldown)
            {
                fuel = 1f;
            }
            else
            {
                // Example: fuel 0.5 after 2 s gives 0.5 + 2 × 0.125 = 0.75, capped at 1.
                fuel = Mathf.MoveTowards(
                    fuel,
                    1f,
                    Mathf.Max(0f, now - lastUpdateAt) * RechargePerSecond);
            }
            lastUpdateAt = now;
        }

        internal static void Reset()
        {
            fuel = 1f;
            lastUpdateAt = Time.time;
        }
    }

    /// <summary>
    /// Priority.First puts this prefix ahead of lower-priority Update prefixes, so they already see
    /// the isolated fuel.
    /// </summary>
    [HarmonyPatch(typeof(RocketLauncher), "Update")]
    [HarmonyPriority(Priority.First)]
    internal static class RedGrenadeFuelUpdateIsolationPatch
    {
        private struct State
        {
            internal bool Active;
            internal WeaponCharges Charges;
            internal float NativeFuel;
        }

        private static void Prefix(RocketLauncher __instance, out State __state)
        {
            __state = new State();
            if (__instance == null || __instance.variation != 2 ||
                Plugin.Instance == null || !Plugin.Instance.IsGrenadeModeEnabled(__instance))
            {
                return;
            }

            WeaponCharges charges = MonoSingleton<WeaponCharges>.Instance;
            if (charges == null)
            {
                return;
            }

            __state.Active = true;
            __state.Charges = charges;
            __state.NativeFuel = charges.rocketNapalmFuel;
            // Current refreshes first, so the refill up to this frame is included.
            charges.rocketNapalmFuel = RedGrenadeFuelIsolation.Current;
        }

        /// <summary>
        /// Also runs when the call throws, so the shared native value is always restored.
        /// </summary>
        private static System.Exception Finalizer(State __state, System.Exception __exception)
        {
            if (__state.Active && __state.Charges != null)
            {
                RedGrenadeFuelIsolation.Capture(__state.Charges.rocketNapalmFuel);
                __state.Charges.rocketNapalmFuel = __state.NativeFuel;
            }
            return __exception;
        }
    }

    /// <summary>
    /// The same swap around ShootNapalm, so a shot consumes mod fuel and the remainder is captured.
    /// </summary>
    [HarmonyPatch(typeof(RocketLauncher), "ShootNapalm")]
    [HarmonyPriority(Priority.First)]
    internal static class RedGrenadeFuelShotIsolationPatch
    {
        private struct State
        {
            internal bool Active;
            internal WeaponCharges Charges;
            internal float NativeFuel;
        }

        private static void Prefix(RocketLauncher __instance, out State __state)
        {
            __state = new State();
            if (__instance == null || __instance.variation != 2 ||
                Plugin.Instance == null || !Plugin.Instance.IsGrenadeModeEnabled(__instance))
            {
                return;
            }

            WeaponCharges charges = MonoSingleton<WeaponCharges>.Instance;
            if (charges == null)
            {
                return;
            }

            __state.Active = true;
            __state.Charges = charges;
            __state.NativeFuel = charges.rocketNapalmFuel;
            charges.rocketNapalmFuel = RedGrenadeFuelIsolation.Current;
        }

        private static System.Exception Finalizer(State __state, System.Exception __exception)
        {
            if (__state.Active && __state.Charges != null)
            {
                RedGrenadeFuelIsolation.Capture(__state.Charges.rocketNapalmFuel);
                __state.Charges.rocketNapalmFuel = __state.NativeFuel;
            }
            return __exception;
        }
    }
}
