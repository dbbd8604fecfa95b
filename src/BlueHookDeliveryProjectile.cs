/*
 * Moves a grenade object in a straight line from its spawn position to Target over a quarter
 * second, then reports the arrival to HookPointManager and destroys itself. Launch freezes the
 * object's physics and hides its own visuals, then attaches a blue sphere as the only visible
 * marker. Update then interpolates each frame. Grenade and Target must be set before Launch,
 * because Update does nothing until Launch has run.
 */
using UnityEngine;

namespace GrenadeLauncherMod
{
    internal sealed class BlueHookDeliveryProjectile : MonoBehaviour
    {
        internal Grenade Grenade;
        internal Vector3 Target;
        private const float TravelDuration = 0.25f;
        private Vector3 start;
        private float startedAt;
        private bool launched;
        private bool completed;

        internal void Launch()
        {
            // Repeated calls are ignored, and a null Grenade leaves the object inert.
            if (launched || Grenade == null) return;
            launched = true;
            start = transform.position;
            startedAt = Time.time;
            // Deliberately no custom-gravity integration. This is a straight-line
            // delivery object; the completion position is registered before destroying it.
            var rb = Grenade.rb != null ? Grenade.rb : GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.useGravity = false;
                rb.SetGravityMode(false);
                // Kinematic, so physics does not fight the position Update sets each frame.
                rb.isKinematic = true;
            }
            foreach (var gravity in GetComponents<CustomGravity>()) if (gravity != null) gravity.useGravity = false;
            foreach (var c in GetComponentsInChildren<Collider>(true)) if (c != null) c.enabled = false;
            foreach (var r in GetComponentsInChildren<Renderer>(true)) if (r != null) r.enabled = false;
            foreach (var trail in GetComponentsInChildren<TrailRenderer>(true)) if (trail != null) trail.enabled = false;
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            foreach (var light in GetComponentsInChildren<Light>(true)) if (light != null) light.enabled = false;
            var dot = BlueSphereVisualFactory.Create(start, PluginSettings.BluePointSize);
            var dotCollider = dot.GetComponent<Collider>();
            if (dotCollider != null)
            {
                // Destroy is deferred to the end of the frame, so disabling first stops the
                // collider acting in the meantime.
                dotCollider.enabled = false;
                Object.Destroy(dotCollider);
            }
            // Keeping the world position leaves the dot at start, and parenting makes it travel
            // and be destroyed with this object.
            dot.transform.SetParent(transform, true);
        }

        private void Update()
        {
            if (!launched || completed) return;
            // For example, 0.1 s after launch gives 0.4, so the object is 40% of the way to
            // Target; the clamp makes the last frame land exactly on Target.
            float normalised = Mathf.Clamp01((Time.time - startedAt) / TravelDuration);
            transform.position = Vector3.Lerp(start, Target, normalised);
            if (normalised < 1f) return;
            // Set before reporting, so the delivery is reported once even though Destroy only
            // takes effect at the end of the frame.
            completed = true;
            HookPointManager.CompleteDelivery(Target, Grenade != null ? Grenade.sourceWeapon : null);
            Object.Destroy(gameObject);
        }
    }
}
