using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// Blue and green alternate fires in grenade mode. Each is charged by the variant's primary
    /// grenade shots and emptied by its use.
    /// </summary>
    internal static class AlternateFireController
    {
        /// <summary>Primary shots for a full charge; with No Weapon Cooldown one is enough.</summary>
        private const int ShotsPerCharge = 4;
        /// <summary>How far the blue hook point can be sent when the aim meets nothing.</summary>
        private const float BlueRange = 100f;

        private static int blueShots;
        private static int greenShots;
        private static Vector3 blueTarget;

        internal static float BlueCooldownProgress => Charge(blueShots);
        internal static float GreenCooldownProgress => Charge(greenShots);

        internal static void OnBluePrimaryFired() { blueShots = Mathf.Clamp(blueShots + 1, 0, ShotsPerCharge); }
        internal static void OnGreenPrimaryFired() { greenShots = Mathf.Clamp(greenShots + 1, 0, ShotsPerCharge); }

        /// <summary>
        /// Fires on the press only, when the variant is charged and the launcher is ready. Blue
        /// sends a hook point to where the camera aims; green fires the launcher's cannonball.
        /// </summary>
        internal static void TryFire(RocketLauncher launcher, bool pressedThisFrame)
        {
            if (!pressedThisFrame || launcher == null || !RocketCooldownSync.Ready(launcher)) return;
            if (launcher.variation == 0 && BlueCooldownProgress >= 1f)
            {
                Transform aim = MonoSingleton<CameraController>.Instance.transform;
                blueTarget = Physics.Raycast(aim.position, aim.forward, out RaycastHit hit, BlueRange)
                    ? hit.point
                    : aim.position + aim.forward * BlueRange;
                blueShots = 0;
                // The grenade this shot spawns becomes the delivery, through LaunchBlueDelivery.
                GrenadeSpawnContext.Enter(GrenadeProjectileProfile.BlueHook);
                try
                {
                    launcher.Shoot();
                }
                finally
                {
                    GrenadeSpawnContext.Exit();
                }
            }
            else if (launcher.variation == 1 && GreenCooldownProgress >= 1f)
            {
                greenShots = 0;
                launcher.ShootCannonball();
            }
        }

        /// <summary>Sends a grenade spawned by a blue hook shot to the aimed target.</summary>
        internal static void LaunchBlueDelivery(Grenade grenade)
        {
            BlueHookDeliveryProjectile delivery = grenade.gameObject.AddComponent<BlueHookDeliveryProjectile>();
            delivery.Grenade = grenade;
            delivery.Target = blueTarget;
            delivery.Launch();
        }

        internal static void Reset()
        {
            blueShots = 0;
            greenShots = 0;
        }

        private static float Charge(int shots) => Mathf.Clamp01(shots / (float)(CooldownRules.NoWeaponCooldown ? 1 : ShotsPerCharge));
    }
}
