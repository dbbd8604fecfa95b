using HarmonyLib;
using System;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// A stuck launcher grenade may be detonated only by a revolver beam, so this is true only
    /// while a beam executes its hits.
    /// </summary>
    internal static class StuckDetonationContext
    {
        private static int depth;

        internal static bool CanCurrentBeamDetonate => depth > 0;

        internal static void Enter() { depth++; }
        internal static void Exit() { depth = Math.Max(0, depth - 1); }
    }

    [HarmonyPatch(typeof(RevolverBeam), "ExecuteHits")]
    internal static class StuckDetonationBeamPatch
    {
        private static void Prefix() { StuckDetonationContext.Enter(); }

        /// <summary>A finalizer, so the depth comes back down even if ExecuteHits throws.</summary>
        private static Exception Finalizer(Exception __exception) { StuckDetonationContext.Exit(); return __exception; }
    }
}
