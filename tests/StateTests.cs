/*
 * xUnit tests of how the grenade-mode choice is stored per save slot and variant. It is kept
 * across a restart in the folder's state file, imported once from the old .cfg, and read from the
 * .cfg again when the state file cannot be parsed. Each Game here is disposed before the next one
 * uses the same folder.
 */
using GrenadeLauncherMod;
using System.IO;
using Xunit;

namespace GrenadeLauncher.Tests
{
    public class StateTests
    {
        [Fact]
        public void A_choice_belongs_to_its_save_slot_and_survives_a_restart()
        {
            // The folder outlives the first Game so that the second can load the same state.
            string folder;
            using (Game game = new Game())
            {
                folder = game.Folder;
                GameProgressSaver.currentSlot = 1;
                Plugin.Instance.SetGrenadeModeEnabled(2, true);
                // A choice made in slot 1 is not seen from slot 0.
                GameProgressSaver.currentSlot = 0;
                Assert.False(Plugin.Instance.IsGrenadeModeEnabled(2));
            }
            using (Game again = new Game(folder))
            {
                // After the restart, slot 1 still has variant 2 on, and only that variant.
                GameProgressSaver.currentSlot = 1;
                Assert.True(Plugin.Instance.IsGrenadeModeEnabled(2));
                Assert.False(Plugin.Instance.IsGrenadeModeEnabled(1));
            }
        }

        [Fact]
        public void The_old_loader_config_is_imported_once_and_its_legacy_flag_migrated()
        {
            // A fresh temporary folder has no state file, so the old config is the only source.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string oldConfig = Path.Combine(folder, Plugin.Guid + ".cfg");
            File.WriteAllLines(oldConfig, new[]
            {
                "[General]",
                "SaveSlot1UsesGrenadeLauncher = true",
                "[Loadout]",
                "SaveSlot0UsesGrenadeLauncher = true",
                "SaveSlot2RocketVariant1UsesGrenadeLauncher = true",
                "SaveSlot2PerVariantLoadoutMigrated = true",
                "SaveSlotUsesGrenadeLauncher = true",
                "SaveSlot3UsesGrenadeLauncher = 1",
            });
            using (Game game = new Game(folder))
            {
                // Unmigrated, slot 0's legacy flag answers for every variant and is copied to them.
                Plugin.Instance.SetGrenadeModeEnabled(0, false);
                Assert.False(Plugin.Instance.IsGrenadeModeEnabled(0));
                Assert.True(Plugin.Instance.IsGrenadeModeEnabled(1) && Plugin.Instance.IsGrenadeModeEnabled(2));
                // A slot of -1 gets the same answer as slot 0 did.
                GameProgressSaver.currentSlot = -1;
                Assert.True(Plugin.Instance.IsGrenadeModeEnabled(2));
                // Slot 2 is marked migrated, so only its per-variant key counts: variant 1 on,
                // variant 0 off.
                GameProgressSaver.currentSlot = 2;
                Assert.True(Plugin.Instance.IsGrenadeModeEnabled(1));
                Assert.False(Plugin.Instance.IsGrenadeModeEnabled(0));
                // Another section, a key without a slot number and a non-boolean value are skipped.
                GameProgressSaver.currentSlot = 1;
                Assert.False(Plugin.Instance.AnyGrenadeModeEnabled);
                GameProgressSaver.currentSlot = 3;
                Assert.False(Plugin.Instance.AnyGrenadeModeEnabled);
            }
            // Once the state file exists, the old config is not read again.
            File.WriteAllLines(oldConfig, new[] { "[Loadout]", "SaveSlot4UsesGrenadeLauncher = true" });
            using (Game again = new Game(folder))
            {
                GameProgressSaver.currentSlot = 4;
                Assert.False(Plugin.Instance.AnyGrenadeModeEnabled);
            }
        }

        [Fact]
        public void An_unreadable_state_file_falls_back_to_the_old_config()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The state file is not valid JSON.
            File.WriteAllText(Path.Combine(folder, Plugin.Guid + ".state.json"), "{ not json");
            File.WriteAllLines(Path.Combine(folder, Plugin.Guid + ".cfg"), new[]
            {
                "[Loadout]",
                "SaveSlot0RocketVariant2UsesGrenadeLauncher = true",
                "SaveSlot0PerVariantLoadoutMigrated = true",
            });
            using Game game = new Game(folder);
            // The fallback reads slot 0's migrated key, so only variant 2 is on.
            Assert.True(Plugin.Instance.IsGrenadeModeEnabled(2));
            Assert.False(Plugin.Instance.IsGrenadeModeEnabled(0));
        }
    }
}
