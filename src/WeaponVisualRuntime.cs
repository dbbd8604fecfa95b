using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// The launcher's feedback in grenade mode: its own shot sound in place of the vanilla one,
    /// and the cooldown dial of the red burst.
    /// </summary>
    internal sealed class WeaponVisualRuntime : MonoBehaviour
    {
        private static readonly Dictionary<RocketLauncher, AudioSource> shotAudio = new Dictionary<RocketLauncher, AudioSource>();

        internal static void RegisterLauncher(RocketLauncher launcher)
        {
            if (launcher != null) shotAudio[launcher] = launcher.GetComponent<AudioSource>();
        }

        internal static AudioSource GetVanillaShotAudio(RocketLauncher launcher) =>
            launcher != null && shotAudio.TryGetValue(launcher, out AudioSource audio) ? audio : null;

        internal static bool ShouldReplaceVanillaShotFeedback(RocketLauncher launcher) =>
            Plugin.Instance != null && Plugin.Instance.IsGrenadeModeEnabled(launcher);

        /// <summary>
        /// Plays a copy of the vanilla shot sound, pitched by profile: a blue hook shot lower, a
        /// red burst shot higher than a primary grenade shot.
        /// </summary>
        internal static void NotifyShot(RocketLauncher launcher, GrenadeProjectileProfile profile)
        {
            AudioSource vanilla = GetVanillaShotAudio(launcher);
            if (vanilla == null) return;
            AudioSource copy = new GameObject("Grenade Shot Sound").AddComponent<AudioSource>();
            copy.transform.position = vanilla.transform.position;
            copy.clip = vanilla.clip;
            copy.volume = vanilla.volume;
            copy.pitch = profile == GrenadeProjectileProfile.BlueHook ? 0.8f : profile == GrenadeProjectileProfile.RedBurst ? 1.5f : 1.25f;
            copy.Play();
            Destroy(copy.gameObject, 2f);
        }

        /// <summary>
        /// The red variant's dial shows the burst cooldown's progress. On every variant the arm
        /// turns with the dial's fill, one full turn at 1.
        /// </summary>
        internal static void SyncCooldownDial(RocketLauncher launcher, Image dial, RectTransform arm)
        {
            if (launcher == null || dial == null) return;
            if (launcher.variation == 2) dial.fillAmount = RedBurstController.CooldownProgress;
            if (arm != null) arm.localRotation = Quaternion.Euler(Vector3.forward * (-360f * dial.fillAmount));
        }

        private void OnDestroy()
        {
            shotAudio.Clear();
        }
    }
}
