/*
 * xUnit tests of how a grenade struck by the Hammer becomes a beam whose damage comes from the
 * settings, compared with a rocket and with a strike by another weapon.
 */
using GrenadeLauncherMod;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GrenadeLauncher.Tests
{
    public class JackhammerTests
    {
        /// <summary>The damage that a rocket explosion from the named weapon deals the player it reaches.</summary>
        private static int Explode(Game game, string weapon)
        {
            game.Level.Player.hp = 100;
            Explosion explosion = new GameObject("Explosion").AddComponent<Explosion>();
            explosion.sourceWeapon = new GameObject(weapon);
            explosion.rocketExplosion = true;
            explosion.Collide(game.Level.Player.playerCollider);
            return 100 - game.Level.Player.hp;
        }

        private static RevolverBeam Strike(Game game, Grenade grenade, GameObject weapon)
        {
            game.Level.Player.hp = 100;
            // Strikes the grenade toward the centre of the player's collider and steps a frame so
            // the beam exists, then returns the newest RevolverBeam.
            grenade.GrenadeBeam(game.Level.Player.playerCollider.bounds.center, weapon);
            FrameDriver.Step();
            return Object.FindObjectsOfType<RevolverBeam>().Last();
        }

        [Fact]
        public void A_struck_launcher_grenade_makes_a_beam_that_hurts_by_the_settings()
        {
            using Game game = new Game();
            game.Draw(0, true);
            Game.Press(game.Input.Fire1);
            Grenade grenade = game.Grenades.Single();
            grenade.hitterWeapon = "revolver0";
            RevolverBeam beam = Strike(game, grenade, game.Level.Hammer.gameObject);
            // The strike keeps the grenade's hitterWeapon and passes it on to the beam. The beam's
            // enemy damage comes from the setting, and it deals the player 30.
            Assert.Equal("revolver0", grenade.hitterWeapon);
            Assert.Equal("revolver0", beam.hitterOverride);
            Assert.Equal(PluginSettings.JackhammerGrenadeDamage, beam.enemyDamageOverride);
            Assert.Equal(70, game.Level.Player.hp);

            // Right after the strike, "Hammer Saw" explosions deal 30 while "Rocket Launcher" ones
            // deal the default. By 2.1 seconds later, "Hammer Saw" deals the default too.
            Assert.Equal(30, Explode(game, "Hammer Saw"));
            Assert.Equal(Explosion.PlayerDamage, Explode(game, "Rocket Launcher"));
            FrameDriver.Wait(2.1f);
            Assert.Equal(Explosion.PlayerDamage, Explode(game, "Hammer Saw"));
        }

        [Fact]
        public void Rockets_and_strikes_by_other_weapons_are_left_alone()
        {
            using Game game = new Game();
            RocketLauncher launcher = game.Draw(0, false);
            Game.Press(game.Input.Fire1);
            // A rocket, and a grenade struck by the launcher itself, get no damage override, and
            // each beam takes 10 hp.
            Assert.Equal(0f, Strike(game, game.Grenades.Single(), game.Level.Hammer.gameObject).enemyDamageOverride);
            Assert.Equal(90, game.Level.Player.hp);

            game.Draw(0, true);
            FrameDriver.Wait(1f);
            Game.Press(game.Input.Fire1);
            Assert.Equal(0f, Strike(game, game.Grenades.Single(), launcher.gameObject).enemyDamageOverride);
            Assert.Equal(90, game.Level.Player.hp);
        }
    }
}
