using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>Keeps the one blue hook point that the whiplash can pull the player to.</summary>
    internal static class HookPointManager
    {
        private static GameObject current;

        /// <summary>Replaces the previous point with a new one where the delivery ended.</summary>
        internal static void CompleteDelivery(Vector3 position, GameObject sourceWeapon)
        {
            Clear();
            current = BlueSphereVisualFactory.Create(position, PluginSettings.BluePointSize);
            current.name = "Blue Hook Point";
            current.AddComponent<HookPoint>();
        }

        internal static void Clear()
        {
            if (current != null) Object.Destroy(current);
            current = null;
        }
    }
}
