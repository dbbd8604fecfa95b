using BepInEx;
using GrenadeLauncherMod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The tests share one process-wide Harmony and one scene, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrenadeLauncher.Tests
{
    /// <summary>
    /// The plug-in loaded as the mod loader loads it (a GameObject with Plugin added, the config
    /// folder set), with the shared level built beside it. Disposing unloads it and clears the scene.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        internal readonly string Folder;
        internal readonly Level Level;
        internal readonly List<AudioSource> Heard = new List<AudioSource>();
        private readonly GameObject loader;

        internal Game(string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory().FullName;
            Paths.ConfigPath = Folder;
            loader = new GameObject("BepInEx Manager");
            loader.AddComponent<Plugin>();
            Level = Level.Build();
            AudioSource.Played += Heard.Add;
        }

        internal PlayerInput Input => Level.Input;
        internal List<Grenade> Grenades => Object.FindObjectsOfType<Grenade>().ToList();

        /// <summary>Sets the variant's grenade mode, draws it and waits out the draw delay.</summary>
        internal RocketLauncher Draw(int variant, bool grenadeMode)
        {
            Plugin.Instance.SetGrenadeModeEnabled(variant, grenadeMode);
            RocketLauncher launcher = Level.Equip(variant);
            FrameDriver.Wait(0.3f);
            return launcher;
        }

        internal static void Hold(InputActionState action, float seconds)
        {
            action.Set(true);
            FrameDriver.Wait(seconds);
            action.Set(false);
            FrameDriver.Step();
        }

        /// <summary>Presses the action for one frame.</summary>
        internal static void Press(InputActionState action) => Hold(action, 0.01f);

        /// <summary>Puts the launcher away and draws it again.</summary>
        internal static void Redraw(RocketLauncher launcher)
        {
            launcher.gameObject.SetActive(false);
            launcher.gameObject.SetActive(true);
        }

        /// <summary>Fires a revolver beam from the camera through the point.</summary>
        internal void Beam(Vector3 through)
        {
            Transform eye = Level.Camera.transform;
            GameObject beam = new GameObject("Revolver Beam");
            beam.transform.position = eye.position;
            beam.transform.rotation = Quaternion.LookRotation(through - eye.position);
            beam.AddComponent<RevolverBeam>();
            FrameDriver.Step();
        }

        internal void Unload()
        {
            Object.Destroy(loader);
            FrameDriver.Step();
        }

        public void Dispose()
        {
            AudioSource.Played -= Heard.Add;
            if (loader != null) Unload();
            FrameDriver.Clear();
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = false;
            // Ready times are kept on the game clock across loads; the next test starts ready.
            RocketCooldownSync.Reset();
            GameProgressSaver.currentSlot = 0;
            GrenadeLauncherIntegration.GrenadeModeProvider = null;
            GrenadeLauncherIntegration.ExternalSecondaryProvider = null;
            GrenadeLauncherIntegration.ProjectileAppearanceProvider = null;
        }
    }
}
