using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>Drives the red burst each frame, and clears every alternate fire's state on unload.</summary>
    internal sealed class AlternateFireRuntime : MonoBehaviour
    {
        private void Update()
        {
            RedBurstController.Update();
        }

        internal static void CleanupAll()
        {
            RedBurstController.Reset();
            RedGrenadeFuelIsolation.Reset();
            GrenadeAlternateUpdatePatch.ResetAudioTracking();
            AlternateFireController.Reset();
            HookPointManager.Clear();
        }
    }
}
