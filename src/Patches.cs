/*
 * Harmony patches that turn RocketLauncher shots into grenade-mode shots and keep their side
 * effects consistent. The Shoot prefix checks the plugin's per-variant setting, swaps in the
 * configured fire interval, and enters GrenadeSpawnContext and a projectile-appearance context.
 * Its finalizer unwinds these, then applies the shared cooldown, shot visuals and Alternate Fire
 * notifications. Static depth counters and a stack tell other patches whether a grenade shot, a
 * HookArm update or a marked Jackhammer beam is running. The Jackhammer chain runs in order:
 * GrenadeBeam tags hitterWeapon, RevolverBeam.Start turns the tag into a marker, ExecuteHits
 * pushes its self damage, and GetHurt and Explosion.Collide read it.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GrenadeLauncherMod;

[HarmonyPatch(typeof(LeaderboardController), nameof(LeaderboardController.SubmitCyberGrindScore))]
internal static class CyberGrindLeaderboardPatch
{
    private static bool Prefix()
    {
        Plugin.LogSource?.LogInfo("Blocked Cyber Grind leaderboard submission while Grenade Launcher is loaded; local high score remains enabled.");
        // Returning false skips SubmitCyberGrindScore entirely.
        return false;
    }
}

/// <summary>
/// Depth counter for nested Shoot calls. Only the outermost Enter sets Profile, so a nested Enter
/// with another profile leaves it unchanged. Exit clamps at zero and does not clear Profile.
/// </summary>
internal static class GrenadeSpawnContext
{
    private static int depth;
    internal static bool Active => depth > 0;
    internal static GrenadeProjectileProfile Profile { get; private set; }
    internal static void Enter(GrenadeProjectileProfile profile = GrenadeProjectileProfile.Primary)
    {
        if (depth == 0) Profile = profile;
        depth++;
    }
    internal static void Exit() { depth = Math.Max(0, depth - 1); }
    internal static void Reset() { depth = 0; Profile = GrenadeProjectileProfile.Primary; }
}

/// <summary>
/// Shared RocketLauncher availability for the standard and grenade firing paths. The No Weapon Cooldown
/// cheat clears it.
/// </summary>
internal static class RocketCooldownSync
{
    /// <summary>
    /// Minimum cooldown applied whenever a launcher is enabled, even if its ready time has passed.
    /// </summary>
    private const float EquipDrawDelay = 0.25f;

    /// <summary>
    /// Absolute Time.time values shared by every launcher because they are static; 0 means ready
    /// now.
    /// </summary>
    private static float standardReadyAt;
    private static float grenadeReadyAt;
    private static readonly AccessTools.FieldRef<RocketLauncher, float> Cooldown = AccessTools.FieldRefAccess<RocketLauncher, float>("cooldown");

    internal static bool Ready(RocketLauncher launcher) => CooldownRules.NoWeaponCooldown || launcher == null || Cooldown(launcher) <= 0f;

    internal static void ApplyAfterShot(RocketLauncher firedLauncher, bool grenadeShot)
    {
        if (CooldownRules.NoWeaponCooldown) { Reset(); return; }
        // Example: FireInterval 0.8 at time 10 gives grenadeReadyAt 10.8. Negative intervals clamp
        // to 0, and a null launcher counts as a 1 second rate.
        if (grenadeShot) grenadeReadyAt = Time.time + Mathf.Max(0f, PluginSettings.FireInterval);
        else standardReadyAt = Time.time + Mathf.Max(0f, firedLauncher != null ? firedLauncher.rateOfFire : 1f);
    }

    internal static void ApplyWhenEquipped(RocketLauncher launcher)
    {
        if (launcher == null) return;
        if (CooldownRules.NoWeaponCooldown)
        {
            Reset();
            Cooldown(launcher) = 0f;
            return;
        }
        // The timestamp is chosen by the launcher's current mode, so grenade and standard shots
        // keep separate waits.
        float readyAt = Plugin.Instance != null && Plugin.Instance.IsGrenadeModeEnabled(launcher) ? grenadeReadyAt : standardReadyAt;
        // Example: equipped at 10.5 with readyAt 10.8 gives max(0.25, 0.3) = 0.3; a ready time
        // already past gives a negative difference and so 0.25.
        Cooldown(launcher) = Mathf.Max(EquipDrawDelay, readyAt - Time.time);
    }

    internal static void Reset()
    {
        standardReadyAt = 0f;
        grenadeReadyAt = 0f;
    }
}

internal static class CooldownRules
{
    internal static bool NoWeaponCooldown => ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown;
}

[HarmonyPatch(typeof(RocketLauncher), "OnEnable")]
internal static class RocketLauncherEquipCooldownPatch
{
    /// <summary>
    /// Last priority makes this cooldown write come after other OnEnable postfixes.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(RocketLauncher __instance)
    {
        RocketCooldownSync.ApplyWhenEquipped(__instance);
        WeaponVisualRuntime.RegisterLauncher(__instance);
    }
}

[HarmonyPatch(typeof(RocketLauncher), nameof(RocketLauncher.Shoot))]
internal static class RocketLauncherShootPatch
{
    private static readonly AccessTools.FieldRef<RocketLauncher, WeaponIdentifier> WeaponId = AccessTools.FieldRefAccess<RocketLauncher, WeaponIdentifier>("wid");

    /// <summary>
    /// Carries from Prefix to Finalizer what was changed, so it can be undone and the follow-up
    /// notifications sent.
    /// </summary>
    private struct State
    {
        internal bool Active;
        internal bool EnteredContext;
        internal bool DualWieldDuplicate;
        internal bool NotifyGreenPrimary;
        internal bool NotifyBluePrimary;
        internal GrenadeProjectileProfile ProjectileProfile;
        internal float RateOfFire;
        internal AudioSource VanillaShotAudio;
        internal bool VanillaShotAudioMuted;
        internal bool VanillaShotAudioOriginalMute;
    }

    private static bool Prefix(RocketLauncher __instance, out State __state)
    {
        bool active = Plugin.Instance != null && Plugin.Instance.IsGrenadeModeEnabled(__instance);
        WeaponIdentifier identifier = WeaponId(__instance);
        bool dualWieldDuplicate = identifier != null && identifier.duplicate;
        // Filled before the early return so the finalizer has DualWieldDuplicate even for standard
        // shots. A nested shot inherits the outer context's profile.
        __state = new State { Active = active, DualWieldDuplicate = dualWieldDuplicate, ProjectileProfile = GrenadeSpawnContext.Active ? GrenadeSpawnContext.Profile : GrenadeProjectileProfile.Primary, RateOfFire = __instance.rateOfFire };
        if (!active) return true;

        if (WeaponVisualRuntime.ShouldReplaceVanillaShotFeedback(__instance))
        {
            // Mute the vanilla shot audio while the visual runtime replaces the shot feedback.
            __state.VanillaShotAudio = WeaponVisualRuntime.GetVanillaShotAudio(__instance);
            if (__state.VanillaShotAudio != null)
            {
                // The prior mute flag is saved so the finalizer can restore it instead of forcing
                // unmute.
                __state.VanillaShotAudioOriginalMute = __state.VanillaShotAudio.mute;
                __state.VanillaShotAudio.mute = true;
                __state.VanillaShotAudioMuted = true;
            }
        }

        // rateOfFire holds FireInterval only for the duration of Shoot; Restore puts the saved
        // value back.
        __instance.rateOfFire = PluginSettings.FireInterval;
        if (!GrenadeSpawnContext.Active)
        {
            // Only the outermost grenade shot notifies Alternate Fire of a Green or Blue primary shot.
            __state.NotifyGreenPrimary = __instance.variation == 1;
            __state.NotifyBluePrimary = __instance.variation == 0;
            GrenadeSpawnContext.Enter();
            __state.EnteredContext = true;
        }
        // Entered on every active shot, nested ones included, and paired with the Exit in Restore.
        GrenadeLauncherProjectileAppearanceContext.Enter(GrenadeLauncherIntegration.ConsumeProjectileAppearance(__instance, __state.ProjectileProfile));
        return true;
    }

    private static Exception Finalizer(RocketLauncher __instance, State __state, Exception __exception)
    {
        // Runs first so the rate and contexts are unwound even when Shoot threw.
        Restore(__instance, __state);
        if (__state.VanillaShotAudioMuted && __state.VanillaShotAudio != null)
        {
            // Stop discards sound started while muted before the mute flag is restored.
            __state.VanillaShotAudio.Stop();
            __state.VanillaShotAudio.mute = __state.VanillaShotAudioOriginalMute;
        }
        // Dual-wield duplicates skip this, so only the non-duplicate shot sets the shared ready
        // times; a failed shot sets none.
        if (__exception == null && !__state.DualWieldDuplicate) RocketCooldownSync.ApplyAfterShot(__instance, __state.Active);
        if (__exception == null && __state.Active) WeaponVisualRuntime.NotifyShot(__instance, __state.ProjectileProfile);
        if (__exception == null && __state.NotifyGreenPrimary) AlternateFireController.OnGreenPrimaryFired();
        if (__exception == null && __state.NotifyBluePrimary) AlternateFireController.OnBluePrimaryFired();
        // Returning the exception lets Harmony rethrow it after cleanup.
        return __exception;
    }

    private static void Restore(RocketLauncher launcher, State state)
    {
        if (!state.Active) return;
        launcher.rateOfFire = state.RateOfFire;
        if (state.EnteredContext) GrenadeSpawnContext.Exit();
        GrenadeLauncherProjectileAppearanceContext.Exit();
    }
}

[HarmonyPatch(typeof(CameraController), nameof(CameraController.CameraShake), new Type[] { typeof(float) })]
internal static class GrenadeLauncherCameraShakePatch
{
    // Camera shake is skipped while a grenade shot is spawning.
    private static bool Prefix() { return !GrenadeSpawnContext.Active; }
}

[HarmonyPatch(typeof(RocketLauncher), "Clunk")]
internal static class GrenadeLauncherClunkPatch
{
    private static bool Prefix(RocketLauncher __instance)
    {
        // Suppress the vanilla clunk wherever the visual runtime replaces the shot feedback.
        return !WeaponVisualRuntime.ShouldReplaceVanillaShotFeedback(__instance);
    }
}

/// <summary>
/// Tags a launcher grenade hit by the Jackhammer just long enough for RevolverBeam.Start.
/// The marker then persists on that beam.
/// </summary>
[HarmonyPatch(typeof(Grenade), nameof(Grenade.GrenadeBeam))]
internal static class GrenadeLauncherJackhammerGrenadeBeamTagPatch
{
    private const string TagPrefix = "grenadelauncher-jackhammer|";

    private struct State
    {
        internal bool Tagged;
        internal string OriginalHitter;
    }

    private static void Prefix(Grenade __instance, GameObject newSourceWeapon, out State __state)
    {
        __state = default;
        // Only launcher grenades struck by a weapon that has a ShotgunHammer in its parents get
        // tagged.
        if (__instance == null || __instance.GetComponent<GrenadeLauncherProjectile>() == null || newSourceWeapon == null || newSourceWeapon.GetComponentInParent<ShotgunHammer>() == null) return;
        __state.Tagged = true;
        __state.OriginalHitter = __instance.hitterWeapon;
        // Example: hitterWeapon "x" becomes "grenadelauncher-jackhammer|x", and null becomes the
        // bare prefix. The Postfix restores it, so the tag exists only while GrenadeBeam runs.
        __instance.hitterWeapon = TagPrefix + (__state.OriginalHitter ?? string.Empty);
    }

    private static void Postfix(Grenade __instance, State __state)
    {
        if (__state.Tagged && __instance != null) __instance.hitterWeapon = __state.OriginalHitter;
    }

    internal static bool TryApply(RevolverBeam beam)
    {
        // Only beams whose hitterOverride carries the tag are changed; all others return false
        // untouched.
        if (beam == null || string.IsNullOrEmpty(beam.hitterOverride) || !beam.hitterOverride.StartsWith(TagPrefix, StringComparison.Ordinal)) return false;
        // Strips the prefix, leaving the hitter value the grenade had before tagging.
        beam.hitterOverride = beam.hitterOverride.Substring(TagPrefix.Length);
        // Example: a setting of 35.4 rounds to a marker self damage of 35 and a beam damage of
        // 3.5; negative settings become 0.
        int damage = Mathf.RoundToInt(Mathf.Max(0f, PluginSettings.JackhammerGrenadeSelfDamage));
        beam.gameObject.AddComponent<GrenadeLauncherJackhammerBeamMarker>().SelfDamage = damage;
        beam.damage = damage / 10f;
        beam.enemyDamageOverride = Mathf.Max(0f, PluginSettings.JackhammerGrenadeDamage);
        return true;
    }
}

internal sealed class GrenadeLauncherJackhammerBeamMarker : MonoBehaviour
{
    internal int SelfDamage;
}

internal static class GrenadeLauncherJackhammerBeamDamageContext
{
    /// <summary>
    /// A stack lets nested ExecuteHits calls each get back the outer beam's value on exit.
    /// </summary>
    private static readonly Stack<int> selfDamageStack = new Stack<int>();
    private static float delayedExplosionOverrideEndsAt;

    internal static bool Active => selfDamageStack.Count > 0;
    internal static int SelfDamage => Active ? selfDamageStack.Peek() : 0;
    internal static bool IsDelayedExplosionOverrideActive => Time.time <= delayedExplosionOverrideEndsAt;

    internal static void StartDelayedExplosionOverride()
    {
        delayedExplosionOverrideEndsAt = Time.time + 2f;
    }

    internal static bool Enter(RevolverBeam beam)
    {
        GrenadeLauncherJackhammerBeamMarker marker = beam != null ? beam.GetComponent<GrenadeLauncherJackhammerBeamMarker>() : null;
        if (marker == null) return false;
        // Each marked beam also restarts the two-second Hammer Saw explosion window.
        selfDamageStack.Push(marker.SelfDamage); StartDelayedExplosionOverride(); return true;
    }
    /// <summary>
    /// Pops only when the matching Enter pushed, keeping pushes and pops paired.
    /// </summary>
    internal static void Exit(bool entered) { if (entered && selfDamageStack.Count > 0) selfDamageStack.Pop(); }
}

[HarmonyPatch(typeof(RevolverBeam), "Start")]
internal static class GrenadeLauncherJackhammerGrenadeBeamDamagePatch
{
    /// <summary>
    /// The bool result is not needed; unmarked beams are left as they are.
    /// </summary>
    private static void Prefix(RevolverBeam __instance) { GrenadeLauncherJackhammerGrenadeBeamTagPatch.TryApply(__instance); }
}

[HarmonyPatch(typeof(RevolverBeam), "ExecuteHits")]
internal static class GrenadeLauncherJackhammerBeamDamageContextPatch
{
    private static void Prefix(RevolverBeam __instance, out bool __state) => __state = GrenadeLauncherJackhammerBeamDamageContext.Enter(__instance);
    /// <summary>
    /// The finalizer pops the entry even if ExecuteHits throws.
    /// </summary>
    private static Exception Finalizer(bool __state, Exception __exception) { GrenadeLauncherJackhammerBeamDamageContext.Exit(__state); return __exception; }
}

[HarmonyPatch(typeof(NewMovement), nameof(NewMovement.GetHurt))]
internal static class GrenadeLauncherJackhammerSelfDamagePatch
{
    [HarmonyPriority(Priority.Last)]
    private static void Prefix(ref int damage)
    {
        // Running last among prefixes, this replaces whatever amount earlier prefixes set with the
        // marker's self damage.
        if (GrenadeLauncherJackhammerBeamDamageContext.Active) damage = GrenadeLauncherJackhammerBeamDamageContext.SelfDamage;
    }
}

/// <summary>
/// For two seconds after a marked beam hits, a rocket-style Hammer Saw explosion that reaches the player
/// uses the configured Jackhammer grenade self damage.
/// </summary>
[HarmonyPatch(typeof(Explosion), nameof(Explosion.Collide))]
internal static class GrenadeLauncherJackhammerDelayedExplosionDamagePatch
{
    private static void Prefix(Explosion __instance, Collider other)
    {
        if (__instance == null || other == null || !other.CompareTag("Player")) return;
        string sourceName = __instance.sourceWeapon != null ? __instance.sourceWeapon.name : "<none>";
        bool hammerSawExplosion = __instance.rocketExplosion && sourceName.StartsWith("Hammer Saw", StringComparison.Ordinal);
        if (GrenadeLauncherJackhammerBeamDamageContext.IsDelayedExplosionOverrideActive && hammerSawExplosion)
        {
            int damage = Mathf.RoundToInt(Mathf.Max(0f, PluginSettings.JackhammerGrenadeSelfDamage));
            // Only the player damage override is set; other colliders and other explosions are
            // left alone.
            __instance.playerDamageOverride = damage;
        }
    }
}

// Fire rate is applied directly at each RocketLauncher.Shoot boundary so all validation shots on
// that weapon consistently use the current value.

/// <summary>Hides launcher grenades that cannot be whiplashed, and Blue hook deliveries, from Whiplash's grenade lookup.</summary>
[HarmonyPatch(typeof(ObjectTracker), nameof(ObjectTracker.GetGrenade))]
internal static class GrenadeLauncherWhiplashPatch
{
    private static void Postfix(ref Grenade __result)
    {
        if (__result == null) return;
        GrenadeLauncherProjectile component = __result.GetComponent<GrenadeLauncherProjectile>();
        // A null result makes Whiplash find no grenade for this lookup.
        if (component != null && !component.CanBeWhiplashed) __result = null;
        // Blue hook deliveries must not be handed to Whiplash.
        if (__result != null && __result.GetComponent<BlueHookDeliveryProjectile>() != null) __result = null;
    }
}

/// <summary>
/// Tracks when HookArm.FixedUpdate is on the stack, so launcher grenades that are not stuck
/// do not explode during it.
/// </summary>
internal static class GrenadeLauncherHookContext
{
    /// <summary>
    /// Same clamped depth pattern as GrenadeSpawnContext, with no profile.
    /// </summary>
    private static int depth;
    internal static bool Active => depth > 0;
    internal static void Enter() { depth++; }
    internal static void Exit() { depth = Math.Max(0, depth - 1); }
    internal static void Reset() { depth = 0; }
}

[HarmonyPatch(typeof(HookArm), nameof(HookArm.FixedUpdate))]
internal static class GrenadeLauncherHookArmPatch
{
    private static void Prefix() { GrenadeLauncherHookContext.Enter(); }
    /// <summary>
    /// Exits even if FixedUpdate throws, so the depth cannot stay raised.
    /// </summary>
    private static Exception Finalizer(Exception __exception) { GrenadeLauncherHookContext.Exit(); return __exception; }
}

/// <summary>
/// Blue hook deliveries never explode here. A stuck launcher grenade detonates only when the current beam
/// may detonate it; other launcher grenades do not explode while HookArm.FixedUpdate runs.
/// </summary>
[HarmonyPatch(typeof(Grenade), nameof(Grenade.Explode), new[] { typeof(bool), typeof(bool), typeof(bool), typeof(float), typeof(bool), typeof(GameObject), typeof(bool) })]
internal static class GrenadeLauncherHookExplosionPatch
{
    // Returning false skips vanilla Explode; grenades without either component explode normally.
    private static bool Prefix(Grenade __instance)
    {
        if (__instance.GetComponent<BlueHookDeliveryProjectile>() != null) return false;
        GrenadeLauncherProjectile component = __instance.GetComponent<GrenadeLauncherProjectile>();
        if (component == null) return true;
        if (component.IsStuck)
        {
            if (StuckDetonationContext.CanCurrentBeamDetonate) component.DetonateStuck();
            // A stuck launcher grenade never takes the vanilla path; it either calls DetonateStuck
            // or does nothing.
            return false;
        }
        return !GrenadeLauncherHookContext.Active;
    }
}
