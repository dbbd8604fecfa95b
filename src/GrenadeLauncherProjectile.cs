using HarmonyLib;
using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// Turns a rocket fired in grenade mode into a sticky grenade: it arcs under gravity, sticks
    /// to what it touches, and once stuck explodes only through DetonateStuck.
    /// </summary>
    internal sealed class GrenadeLauncherProjectile : MonoBehaviour
    {
        /// <summary>Launch speed for a player whose eye height is the standard one.</summary>
        internal const float LaunchSpeed = 40f;
        internal const float StandardEyeHeight = 2.9f;

        internal GrenadeProjectileProfile Profile;
        internal Color? Tint;
        private Grenade grenade;

        internal bool IsStuck { get; private set; }
        internal bool CanBeWhiplashed => !IsStuck;

        private void Start()
        {
            grenade = GetComponent<Grenade>();
            grenade.rocket = false;
            if (grenade.rb != null)
            {
                grenade.rb.useGravity = true;
                grenade.rb.SetGravityMode(true);
                // Example: an eye height of 2.5 launches at 40 * 2.5 / 2.9, about 34.5, so a
                // shorter player's arc lands as near as a standard one's.
                grenade.rb.velocity = transform.forward * (LaunchSpeed * TrajectoryCalibration.GetEyeHeight() / StandardEyeHeight);
            }

            if (Tint.HasValue)
            {
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) renderer.material.color = Tint.Value;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (IsStuck || collision.collider == null) return;
            IsStuck = true;
            if (grenade != null && grenade.rb != null)
            {
                grenade.rb.velocity = Vector3.zero;
                grenade.rb.isKinematic = true;
            }
            // Parented so it rides along with whatever it stuck to.
            transform.SetParent(collision.transform, true);
        }

        internal void DetonateStuck()
        {
            // Unstuck first, so the Explode patch lets this explosion through.
            IsStuck = false;
            transform.SetParent(null, true);
            GetComponent<Grenade>().Explode();
        }
    }

    /// <summary>
    /// Joins a grenade spawned inside a grenade-mode shot to the plug-in: a blue hook shot's
    /// grenade becomes the hook delivery, any other becomes a launcher grenade with the shot's
    /// profile and appearance.
    /// </summary>
    [HarmonyPatch(typeof(Grenade), "Awake")]
    internal static class GrenadeSpawnPatch
    {
        private static void Postfix(Grenade __instance)
        {
            if (!GrenadeSpawnContext.Active) return;
            if (GrenadeSpawnContext.Profile == GrenadeProjectileProfile.BlueHook)
            {
                AlternateFireController.LaunchBlueDelivery(__instance);
                return;
            }

            GrenadeLauncherProjectile projectile = __instance.gameObject.AddComponent<GrenadeLauncherProjectile>();
            projectile.Profile = GrenadeSpawnContext.Profile;
            projectile.Tint = GrenadeLauncherProjectileAppearanceContext.Current;
        }
    }
}
