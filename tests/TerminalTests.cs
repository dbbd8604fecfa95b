/*
 * An xUnit test of the shop terminal entry for variant 1. It presses the entry's buttons and,
 * after each press, checks the status text, the "weapon.rock1" pref, the grenade-mode state, and
 * the launcher and icon layout.
 */
using GrenadeLauncherMod;
using System.IO;
using UnityEngine;
using Xunit;

namespace GrenadeLauncher.Tests
{
    public class TerminalTests
    {
        [Fact]
        public void The_terminal_steps_a_variant_through_off_equipped_and_grenade_mode()
        {
            using Game game = new Game();
            VariationInfo entry = game.Level.Entries[1];
            RocketLauncher launcher = game.Level.Equip(1);
            game.Level.ShopWindow.SetActive(true);
            FrameDriver.Wait(1.1f);
            // The entry must carry the controller after 1.1 seconds with the shop open.
            Assert.NotNull(entry.GetComponent<RocketVariantTerminalController>());
            // Fires the pointer's OnPressed under the entry's Equipment child, then steps a frame
            // so the result shows.
            void Press(string button)
            {
                entry.transform.Find("Equipment/" + button).GetComponent<ControllerPointer>().OnPressed.Invoke();
                FrameDriver.Step();
            }

            // From equipped, Next enters grenade mode: the pref stays 1 and the state file records
            // "Green": true.
            Press("Buttons/Next Button");
            Assert.Equal("ALTERNATE", entry.equipStatusText);
            Assert.Equal(1, game.Level.Prefs.GetInt("weapon.rock1"));
            Assert.True(Plugin.Instance.IsGrenadeModeEnabled(1));
            Assert.Contains("\"Green\": true", File.ReadAllText(Path.Combine(game.Folder, Plugin.Guid + ".state.json")));
            Assert.True(launcher.gameObject.activeSelf);

            // Pressing the status turns the variant off: pref 0, grenade mode cleared, order
            // buttons hidden, icon at the full 100 and launcher deactivated.
            Press("Equipment Status");
            Assert.Equal("UNEQUIPPED", entry.equipStatusText);
            Assert.Equal(0, game.Level.Prefs.GetInt("weapon.rock1"));
            Assert.False(Plugin.Instance.IsGrenadeModeEnabled(1));
            Assert.False(entry.orderButtons.activeSelf);
            Assert.Equal(new Vector2(100f, 100f), entry.icon.rectTransform.sizeDelta);
            Assert.False(launcher.gameObject.activeSelf);

            // Previous from off goes back to ALTERNATE, restoring the order buttons and the 75
            // icon offset by 25.
            Press("Buttons/Previous Button");
            Assert.Equal("ALTERNATE", entry.equipStatusText);
            Assert.Equal(1, game.Level.Prefs.GetInt("weapon.rock1"));
            Assert.True(entry.orderButtons.activeSelf);
            Assert.Equal(new Vector2(75f, 75f), entry.icon.rectTransform.sizeDelta);
            Assert.Equal(new Vector2(25f, 0f), entry.icon.rectTransform.anchoredPosition);

            // The eye height was captured standing, so a reading off the ground is not needed.
            game.Level.Player.gc.onGround = false;
            Assert.Equal(2.5f, TrajectoryCalibration.GetEyeHeight(), 3);
        }
    }
}
