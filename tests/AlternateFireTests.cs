/*
 * xUnit tests of the launcher's alternate fire for variants 0, 1 and 2. Each test builds a Game in
 * a using block and draws a variant. It then drives Fire1 and Fire2 through Game.Hold, Game.Press
 * and FrameDriver time. Finally it checks the dial, the controllers' static progress, the spawned
 * grenades and the level's native charges.
 */
using GrenadeLauncherMod;
using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GrenadeLauncher.Tests
{
    public class AlternateFireTests
    {
        /// <summary>
        /// The dial is the Image on the launcher's "Timer" child, and its fillAmount is compared
        /// with the controllers' progress values below.
        /// </summary>
        private static Image Dial(RocketLauncher launcher) => launcher.transform.Find("Timer").GetComponent<Image>();

        [Fact]
        public void Blue_charges_by_four_shots_then_sends_a_hook_point_to_the_aim()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(0, true);
            WeaponCharges charges = game.Level.Charges;
            // After 1.1 seconds of Fire1 the dial reads 0.75, three quarters of the four charging
            // shots named in the test.
            Game.Hold(game.Input.Fire1, 1.1f);
            Assert.Equal(0.75f, Dial(launcher).fillAmount);
            Assert.Equal(90f, launcher.transform.Find("Timer/Arm").localRotation.eulerAngles.z, 2);
            // Half a second more completes the charge. Each charging shot played a "Windup" clip,
            // with the pitch rising by 0.1 from 0.7 to 1, rounded to two places so float noise
            // does not fail the comparison.
            Game.Hold(game.Input.Fire1, 0.5f);
            Assert.Equal(1f, AlternateFireController.BlueCooldownProgress);
            Assert.Equal(new[] { 0.7f, 0.8f, 0.9f, 1f }, game.Heard.Where(s => s.clip.name == "Windup").Select(s => (float)Math.Round(s.pitch, 2)));

            FrameDriver.Wait(0.5f);
            Game.Press(game.Input.Fire2);
            // The newest grenade is the delivery: it carries BlueHookDeliveryProjectile, and
            // ObjectTracker has no entry for it.
            Grenade delivery = game.Grenades.Last();
            Assert.NotNull(delivery.GetComponent<BlueHookDeliveryProjectile>());
            Assert.Null(MonoSingleton<ObjectTracker>.Instance.GetGrenade(delivery.transform));
            // Exploding it makes no Explosion. Instead, 0.3 seconds later a blue point stands at
            // the aim, the charge is spent and the native freeze is left unused at 5.
            delivery.Explode();
            FrameDriver.Wait(0.3f);
            Assert.Empty(Object.FindObjectsOfType<Explosion>());
            GameObject point = GameObject.Find("Blue Hook Point");
            Assert.Equal(new Vector3(0f, 2.5f, 19.5f), point.transform.position);
            Assert.Equal(PluginSettings.BluePointSize, point.transform.localScale.x);
            Assert.Equal(Color.blue, point.GetComponent<Renderer>().material.color);
            Assert.Equal(0f, AlternateFireController.BlueCooldownProgress);
            Assert.False(charges.rocketFrozen);
            Assert.Equal(5f, charges.rocketFreezeTime);

            // Another delivery replaces the point; the whiplash pulls the player to it.
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = true;
            // With the cheat on, one Fire1 shot is enough before Fire2. Single requires that the
            // second delivery left exactly one HookPoint, and the hook arm must then bring the
            // player exactly onto it.
            Game.Press(game.Input.Fire1);
            Game.Press(game.Input.Fire2);
            FrameDriver.Wait(0.3f);
            HookPoint hook = Object.FindObjectsOfType<HookPoint>().Single();
            game.Level.HookArm.target = hook.transform;
            FrameDriver.Step();
            Assert.Equal(hook.transform.position, game.Level.Player.transform.position);
        }

        [Fact]
        public void Green_shots_charge_the_cannonball_that_fire2_fires()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(1, true);
            // The native cannonball charge is set to 0.3 only so that the end of the test can show
            // the alternate left it untouched.
            game.Level.Charges.rocketCannonballCharge = 0.3f;
            Game.Hold(game.Input.Fire1, 1.6f);
            Assert.Equal(1f, Dial(launcher).fillAmount);
            FrameDriver.Wait(0.5f);
            Game.Press(game.Input.Fire2);
            Assert.NotNull(GameObject.Find("Cannonball"));
            Assert.Equal(0f, AlternateFireController.GreenCooldownProgress);
            Assert.Equal(0.3f, game.Level.Charges.rocketCannonballCharge);
        }

        [Fact]
        public void Red_fires_a_burst_then_cools_down_with_primary_hidden_and_sprays_its_own_fuel()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(2, true);
            // Holding both buttons fires the burst. After 1.6 seconds there are four RedBurst
            // grenades, and the dial is part-way through the cooldown, mirroring
            // RedBurstController.CooldownProgress.
            game.Input.Fire1.Set(true);
            game.Input.Fire2.Set(true);
            FrameDriver.Wait(1.6f);
            Assert.Equal(4, game.Grenades.Count);
            Assert.All(game.Grenades, g => Assert.Equal(GrenadeProjectileProfile.RedBurst, g.GetComponent<GrenadeLauncherProjectile>().Profile));
            Assert.InRange(Dial(launcher).fillAmount, 0.4f, 0.6f);
            Assert.Equal(RedBurstController.CooldownProgress, Dial(launcher).fillAmount);
            // The native napalm fuel stays full while the burst's own fuel is below half, and
            // eight idle seconds refill that own fuel to 1.
            Assert.Equal(1f, game.Level.Charges.rocketNapalmFuel);
            Assert.True(RedGrenadeFuelIsolation.Current < 0.5f);

            game.Input.Fire1.Set(false);
            game.Input.Fire2.Set(false);
            FrameDriver.Wait(8f);
            Assert.Equal(1f, RedGrenadeFuelIsolation.Current);

            // Switching variant ends a burst after its first shot.
            game.Input.Fire1.Set(true);
            game.Input.Fire2.Set(true);
            // One frame with both buttons held fires a shot. After the switch to variant 0 a
            // further second adds nothing, so the count is the earlier four plus one.
            FrameDriver.Step();
            game.Level.Equip(0);
            FrameDriver.Wait(1f);
            Assert.Equal(5, game.Grenades.Count(g => g.GetComponent<GrenadeLauncherProjectile>()?.Profile == GrenadeProjectileProfile.RedBurst));
        }

        [Fact]
        public void A_throwing_update_undoes_input_suppression_and_charges()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(1, true);
            game.Level.Charges.rocketCannonballCharge = 0.3f;
            // Clearing the CameraController makes Update throw, and reflection wraps that
            // exception in TargetInvocationException.
            MonoSingleton<CameraController>.Instance = null;
            game.Input.Fire1.Set(true);
            game.Input.Fire2.Set(true);
            Assert.Throws<TargetInvocationException>(() => AccessTools.Method(typeof(RocketLauncher), "Update").Invoke(launcher, null));
            // After the throw, Fire2 must read pressed again, the input context depth must be back
            // to 0 and the cannonball charge still 0.3.
            Assert.True(game.Input.Fire2.IsPressed);
            Assert.Equal(0, AlternateFireInputContext.Depth);
            Assert.Equal(0.3f, game.Level.Charges.rocketCannonballCharge);
        }

        [Fact]
        public void Uncharged_or_unready_presses_fire_nothing_and_no_weapon_cooldown_keeps_alternates_ready()
        {
            using Game game = new Game();
            game.Draw(0, true);
            Game.Press(game.Input.Fire2);
            Assert.Empty(game.Grenades);
            Game.Hold(game.Input.Fire1, 1.6f);
            // Pressed straight after the four charging shots, Fire2 is not yet ready, so the count
            // stays at four and the earlier uncharged press added none.
            Game.Press(game.Input.Fire2);
            Assert.Equal(4, game.Grenades.Count);

            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = true;
            // With the cheat on, the alternate fires at once, and the red burst goes past four
            // shots within 1.1 seconds.
            Game.Press(game.Input.Fire2);
            Assert.NotNull(game.Grenades.Last().GetComponent<BlueHookDeliveryProjectile>());
            game.Draw(2, true);
            game.Input.Fire1.Set(true);
            game.Input.Fire2.Set(true);
            FrameDriver.Wait(1.1f);
            Assert.True(game.Grenades.Count(g => g.GetComponent<GrenadeLauncherProjectile>()?.Profile == GrenadeProjectileProfile.RedBurst) > 4);
        }
    }
}
