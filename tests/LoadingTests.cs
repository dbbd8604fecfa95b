/*
 * xUnit tests of loading and unloading the plugin, of settings menu values reaching PluginSettings
 * at once, and of Cyber Grind scores being held back while loaded.
 */
using GrenadeLauncherMod;
using HarmonyLib;
using PluginConfig.API;
using PluginConfig.API.Fields;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GrenadeLauncher.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void Loading_sets_everything_up_and_unloading_undoes_it()
        {
            using Game game = new Game();
            MethodInfo shoot = AccessTools.Method(typeof(RocketLauncher), nameof(RocketLauncher.Shoot));
            // A fresh load must write the state file, register the config, patch Shoot under
            // Plugin.Guid and create a runtime host with three components.
            Assert.True(File.Exists(Path.Combine(game.Folder, Plugin.Guid + ".state.json")));
            Assert.NotNull(PluginConfigurator.Find(Plugin.Guid));
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(shoot).Owners);
            GameObject host = GameObject.Find("Grenade Launcher Runtime");
            Assert.NotNull(host.GetComponent<TerminalIntegration>());
            Assert.NotNull(host.GetComponent<AlternateFireRuntime>());
            Assert.NotNull(host.GetComponent<WeaponVisualRuntime>());

            // Both contexts are entered first so the test can show that unloading leaves them
            // inactive.
            GrenadeSpawnContext.Enter();
            GrenadeLauncherHookContext.Enter();
            game.Unload();

            // GetPatchInfo can give null once no patch is left, hence the ?. and ?? false.
            Assert.False(Harmony.GetPatchInfo(shoot)?.Owners.Contains(Plugin.Guid) ?? false);
            Assert.False(GrenadeSpawnContext.Active);
            Assert.False(GrenadeLauncherHookContext.Active);
            // Unity's == reports a destroyed object as null, so this checks that the host was
            // destroyed.
            Assert.True(host == null);
            Assert.Null(Plugin.Instance);
        }

        [Fact]
        public void A_value_changed_in_the_settings_menu_is_read_next()
        {
            using Game game = new Game();
            ConfigPanel menu = PluginConfigurator.Find(Plugin.Guid).rootPanel;
            ((FloatField)menu.GetField(nameof(PluginSettings.FireInterval))).value = 0.2f;
            ((IntField)menu.GetField(nameof(PluginSettings.RedBurstShotCount))).value = 6;
            // The static settings return the new menu values without any save or reload step.
            Assert.Equal(0.2f, PluginSettings.FireInterval);
            Assert.Equal(6, PluginSettings.RedBurstShotCount);
        }

        [Fact]
        public void Cyber_grind_submissions_are_skipped_and_logged_while_loaded()
        {
            using Game game = new Game();
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured for the log check, and the finally restores it even if
            // the submission throws.
            Console.SetOut(log);
            try { game.Level.Leaderboard.SubmitCyberGrindScore(12); }
            finally { Console.SetOut(console); }
            Assert.Empty(game.Level.Leaderboard.submittedWaves);
            Assert.Contains("Blocked Cyber Grind leaderboard submission", log.ToString());
        }
    }
}
