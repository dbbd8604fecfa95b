/*
 * Measures the player's standing eye height as the camera's height above the bottom of the player
 * collider, and caches the first reading between 0.5 and 10. When EyeHeightScaling is off, or
 * nothing valid has been measured yet, GetEyeHeight returns StandardEyeHeight clamped to the same
 * range.
 */
using System;
using UnityEngine;

namespace GrenadeLauncherMod
{
    internal static class TrajectoryCalibration
    {
        /// <summary>
        /// -1 means not yet measured; once a positive value is stored, nothing here clears or
        /// remeasures it.
        /// </summary>
        private static float cachedEyeHeight = -1f;

        internal static void CaptureStandingEyeHeight()
        {
            if (cachedEyeHeight > 0f || Plugin.Instance == null || !PluginSettings.EyeHeightScaling)
            {
                return;
            }

            float measuredHeight = TryMeasure();
            if (measuredHeight > 0f)
            {
                cachedEyeHeight = measuredHeight;
            }
        }

        internal static float GetEyeHeight()
        {
            float fallback = Mathf.Clamp(GrenadeLauncherProjectile.StandardEyeHeight, 0.5f, 10f);
            if (!PluginSettings.EyeHeightScaling)
            {
                return fallback;
            }

            if (cachedEyeHeight > 0f)
            {
                return cachedEyeHeight;
            }

            // Measures on demand if the terminal scan has not already captured a value.
            float measuredHeight = TryMeasure();
            if (measuredHeight > 0f)
            {
                cachedEyeHeight = measuredHeight;
                return cachedEyeHeight;
            }

            return fallback;
        }

        private static float TryMeasure()
        {
            try
            {
                NewMovement player = MonoSingleton<NewMovement>.Instance;
                CameraController camera = MonoSingleton<CameraController>.Instance;
                if (player == null || player.playerCollider == null || camera == null)
                {
                    return -1f;
                }

                // Readings taken in the air are rejected; a missing ground check counts as
                // grounded.
                if (player.gc != null && !player.gc.onGround)
                {
                    return -1f;
                }

                float height = camera.transform.position.y - player.playerCollider.bounds.min.y;
                // Out-of-range heights and any exception give -1, which callers treat as "no
                // reading".
                return height >= 0.5f && height <= 10f ? height : -1f;
            }
            catch (Exception)
            {
                return -1f;
            }
        }
    }
}
