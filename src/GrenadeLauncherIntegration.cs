using System;
using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// Hooks for other plug-ins. Each provider is optional; while one is unset, or answers
    /// nothing, the plug-in decides on its own.
    /// </summary>
    public static class GrenadeLauncherIntegration
    {
        /// <summary>Grenade mode for a launcher, in place of the saved choice; null leaves the saved choice.</summary>
        public static Func<RocketLauncher, bool?> GrenadeModeProvider;

        /// <summary>True for a launcher whose alternate fire another plug-in takes over.</summary>
        public static Func<RocketLauncher, bool> ExternalSecondaryProvider;

        /// <summary>A tint for the grenades of a launcher's next shot of the profile; null keeps the default look.</summary>
        public static Func<RocketLauncher, GrenadeProjectileProfile, Color?> ProjectileAppearanceProvider;

        internal static bool TryGetExternalGrenadeMode(RocketLauncher launcher, out bool value)
        {
            bool? answer = GrenadeModeProvider?.Invoke(launcher);
            value = answer ?? false;
            return answer.HasValue;
        }

        internal static bool UsesExternalSecondary(RocketLauncher launcher) =>
            ExternalSecondaryProvider != null && ExternalSecondaryProvider(launcher);

        /// <summary>Asked once for each shot, as it is fired.</summary>
        internal static Color? ConsumeProjectileAppearance(RocketLauncher launcher, GrenadeProjectileProfile profile) =>
            ProjectileAppearanceProvider?.Invoke(launcher, profile);
    }
}
