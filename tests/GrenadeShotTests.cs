/*
 * xUnit tests of the launcher's primary fire with grenade mode on and off. Settings are changed
 * through the plugin's config fields, found by the nameof of the matching PluginSettings member.
 * The launcher's private cooldown is read after Game.Redraw to see which mode's ready time was
 * applied. Other checks cover launch speed, sound, sticking, detonation, the providers other
 * plugins can set, and recovery when Shoot throws.
 */
using GrenadeLauncherMod;
using HarmonyLib;
using PluginConfig.API;
using PluginConfig.API.Fields;
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GrenadeLauncher.Tests
{
    public class GrenadeShotTests
    {
        /// <summary>
        /// A Harmony field reference gives direct read and write access to RocketLauncher's private
        /// "cooldown" float.
        /// </summary>
        private static readonly AccessTools.FieldRef<RocketLauncher, float> Cooldown = AccessTools.FieldRefAccess<RocketLauncher, float>("cooldown");

        /// <summary>
        /// The cast goes through object because only the caller knows the field type.
        /// </summary>
        private static T Setting<T>(string guid) => (T)(object)PluginConfigurator.Find(Plugin.Guid).rootPanel.GetField(guid);

        [Fact]
        public void Grenade_mode_fires_arcing_grenades_at_the_fire_interval_with_their_own_sound()
        {
            using Game game = new Game();
            Setting<FloatField>(nameof(PluginSettings.FireInterval)).value = 0.3f;
            RocketLauncher launcher = game.Draw(0, true);
            // With a 0.3 second interval, one second of Fire1 fires at 0, 0.3, 0.6 and 0.9
            // seconds, giving four grenades.
            Game.Hold(game.Input.Fire1, 1f);

            Assert.Equal(4, game.Grenades.Count);
            Grenade first = game.Grenades[0];
            Assert.NotNull(first.GetComponent<GrenadeLauncherProjectile>());
            Assert.False(first.rocket);
            // A launcher grenade arcs: about a second in, the first is falling faster than 5 units
            // a second.
            Assert.True(first.rb.velocity.y < -5f);
            // The forward speed is the launch speed of 40 scaled by eye height over the standard
            // 2.9: 40 × 2.5 / 2.9 ≈ 34.483.
            Assert.Equal(40f * 2.5f / 2.9f, first.rb.velocity.z, 3);
            // Grenade shots bring no camera shake and no "Clunk", only their own sound at pitch
            // 1.25, and the launcher's own AudioSource is left neither playing nor muted.
            Assert.Equal(0f, game.Level.Camera.cameraShaking);
            Assert.DoesNotContain(game.Heard, sound => sound.clip.name == "Clunk");
            Assert.Equal(4, game.Heard.Count(sound => sound.name == "Grenade Shot Sound" && sound.pitch == 1.25f));
            AudioSource vanilla = launcher.GetComponent<AudioSource>();
            Assert.False(vanilla.isPlaying || vanilla.mute);

            // With eye height scaling off, the standard 2.9 gives the plain launch speed.
            Setting<BoolField>(nameof(PluginSettings.EyeHeightScaling)).value = false;
            FrameDriver.Wait(0.3f);
            Game.Press(game.Input.Fire1);
            FrameDriver.Step();
            Assert.Equal(40f, game.Grenades.Last().rb.velocity.z, 3);
        }

        [Fact]
        public void Without_grenade_mode_the_launcher_fires_straight_rockets_at_its_own_rate()
        {
            using Game game = new Game();
            game.Draw(0, false);
            // Over 1.5 seconds the rocket's own rate gives two shots. Each flies straight along z
            // at Grenade.RocketSpeed, with shake and the "Clunk" sound.
            Game.Hold(game.Input.Fire1, 1.5f);
            Assert.Equal(2, game.Grenades.Count);
            Assert.All(game.Grenades, rocket => Assert.True(rocket.rocket && rocket.rb.velocity == new Vector3(0f, 0f, Grenade.RocketSpeed)));
            Assert.True(game.Level.Camera.cameraShaking > 0f);
            Assert.Contains(game.Heard, sound => sound.clip.name == "Clunk");
        }

        [Fact]
        public void Grenade_and_standard_modes_keep_separate_ready_times()
        {
            using Game game = new Game();
            Setting<FloatField>(nameof(PluginSettings.FireInterval)).value = 2f;
            RocketLauncher launcher = game.Draw(0, true);
            Game.Press(game.Input.Fire1);

            Plugin.Instance.SetGrenadeModeEnabled(0, false);
            // After one 2 second interval shot, standard mode reads its own ready time of 0.25.
            // Back in grenade mode, about 2 seconds remain, and the range allows for the frames
            // that have passed.
            Game.Redraw(launcher);
            Assert.Equal(0.25f, Cooldown(launcher));
            Plugin.Instance.SetGrenadeModeEnabled(0, true);
            Game.Redraw(launcher);
            Assert.InRange(Cooldown(launcher), 1.9f, 2f);

            // A dual-wield duplicate's shot leaves the ready times alone.
            FrameDriver.Wait(2f);
            // A shot from a launcher marked as a duplicate still spawns a grenade, but the
            // cooldown stays at 0.25 instead of a fresh 2 seconds.
            launcher.GetComponent<WeaponIdentifier>().duplicate = true;
            Game.Press(game.Input.Fire1);
            Assert.Equal(2, game.Grenades.Count);
            Game.Redraw(launcher);
            Assert.Equal(0.25f, Cooldown(launcher));

            // No Weapon Cooldown clears them.
            launcher.GetComponent<WeaponIdentifier>().duplicate = false;
            FrameDriver.Wait(0.3f);
            Game.Press(game.Input.Fire1);
            // The cheat gives a cooldown of 0. Turning it off again gives 0.25 rather than what is
            // left of the interval, so the stored ready time was cleared, not just hidden.
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = true;
            Game.Redraw(launcher);
            Assert.Equal(0f, Cooldown(launcher));
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = false;
            Game.Redraw(launcher);
            Assert.Equal(0.25f, Cooldown(launcher));
        }

        [Fact]
        public void Launcher_grenades_stick_and_only_a_revolver_beam_detonates_them()
        {
            using Game game = new Game();
            game.Draw(0, true);
            Game.Press(game.Input.Fire1);
            Grenade stuck = game.Grenades.Single();
            FrameDriver.Contact(stuck.gameObject, game.Level.Wall);
            Assert.True(stuck.GetComponent<GrenadeLauncherProjectile>().IsStuck);
            Assert.True(stuck.rb.isKinematic);
            Assert.Same(game.Level.Wall.transform, stuck.transform.parent);

            Vector3 at = stuck.transform.position;
            // Neither a hook pull nor Explode moves or removes a stuck grenade, and no Explosion
            // appears.
            game.Level.HookArm.target = stuck.transform;
            FrameDriver.Step();
            stuck.Explode();
            FrameDriver.Step();
            Assert.True(stuck != null && stuck.transform.position == at);
            Assert.Empty(Object.FindObjectsOfType<Explosion>());

            // A revolver beam at the grenade's position destroys it, which Unity's null check
            // shows, and leaves a single Explosion.
            game.Beam(at);
            Assert.True(stuck == null);
            Assert.Single(Object.FindObjectsOfType<Explosion>());

            // A loose one is pulled to the player without exploding.
            FrameDriver.Wait(0.5f);
            // Single expects the beamed grenade to be gone from the list. The loose one must end
            // within 1 unit of the player, while the Explosion count stays at the beam's one.
            Game.Press(game.Input.Fire1);
            Grenade loose = game.Grenades.Single();
            game.Level.HookArm.target = loose.transform;
            FrameDriver.Step();
            Assert.True(loose != null && Vector3.Distance(loose.transform.position, game.Level.Player.transform.position) < 1f);
            Assert.Single(Object.FindObjectsOfType<Explosion>());
        }

        [Fact]
        public void Providers_of_other_plugins_set_the_mode_take_the_secondary_and_tint_the_shots()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(0, false);
            // The mode provider answers true for this launcher and null for any other, which
            // overrides the false chosen at draw.
            GrenadeLauncherIntegration.GrenadeModeProvider = other => other == launcher ? true : null;
            GrenadeLauncherIntegration.ExternalSecondaryProvider = other => other == launcher;
            GrenadeLauncherIntegration.ProjectileAppearanceProvider = (other, profile) => Color.green;
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = true;

            Game.Press(game.Input.Fire1);
            Grenade grenade = game.Grenades.Single();
            Assert.NotNull(grenade.GetComponent<GrenadeLauncherProjectile>());
            Assert.Equal(Color.green, grenade.GetComponent<Renderer>().material.color);
            // The shot is a tinted launcher grenade, yet the plugin's stored choice for variant 0
            // stays false. Fire2 then adds no grenade and sets the native rocketFrozen instead.
            Assert.False(Plugin.Instance.IsGrenadeModeEnabled(0));

            // Charged, but the alternate is the other plug-in's: the native freeze runs instead.
            Game.Press(game.Input.Fire2);
            Assert.Single(game.Grenades);
            Assert.True(game.Level.Charges.rocketFrozen);
        }

        [Fact]
        public void A_shoot_that_throws_still_restores_the_launcher_and_applies_no_cooldown()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(0, true);
            GrenadeLauncherIntegration.ProjectileAppearanceProvider = (other, profile) => Color.red;
            MonoSingleton<CameraController>.Instance = null;

            Assert.Throws<NullReferenceException>(() => launcher.Shoot());
            // After the throw, the rate of fire, both contexts and the audio must all be as
            // asserted. The cooldown is the standard 0.25 rather than a grenade interval.
            Assert.Equal(1f, launcher.rateOfFire);
            Assert.False(GrenadeSpawnContext.Active);
            Assert.Null(GrenadeLauncherProjectileAppearanceContext.Current);
            AudioSource vanilla = launcher.GetComponent<AudioSource>();
            Assert.False(vanilla.isPlaying || vanilla.mute);
            Game.Redraw(launcher);
            Assert.Equal(0.25f, Cooldown(launcher));
        }
    }
}
