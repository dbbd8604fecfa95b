using PluginConfig.API;
using PluginConfig.API.Fields;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// The plug-in's page in the game's settings menu. Each property reads its field live, so a
    /// value changed in the menu is the one used on the next read.
    /// </summary>
    internal static class PluginSettings
    {
        private static FloatField fireInterval;
        private static FloatField bluePointSize;
        private static BoolField eyeHeightScaling;
        private static FloatField jackhammerGrenadeDamage;
        private static FloatField jackhammerGrenadeSelfDamage;
        private static IntField redBurstShotCount;
        private static FloatField redBurstDuration;
        private static FloatField redBurstCooldown;

        /// <summary>Seconds between grenade shots.</summary>
        internal static float FireInterval => fireInterval.value;
        /// <summary>Diameter of the blue hook point's sphere.</summary>
        internal static float BluePointSize => bluePointSize.value;
        /// <summary>Whether grenade launch speed follows the measured standing eye height.</summary>
        internal static bool EyeHeightScaling => eyeHeightScaling.value;
        /// <summary>Damage to enemies of the beam that the Jackhammer makes of a launcher grenade.</summary>
        internal static float JackhammerGrenadeDamage => jackhammerGrenadeDamage.value;
        /// <summary>Damage to the player from that beam, and from a Hammer Saw explosion soon after.</summary>
        internal static float JackhammerGrenadeSelfDamage => jackhammerGrenadeSelfDamage.value;
        internal static int RedBurstShotCount => redBurstShotCount.value;
        /// <summary>Seconds from the first to the last shot of a red burst.</summary>
        internal static float RedBurstDuration => redBurstDuration.value;
        /// <summary>Seconds after a red burst before the next one may start.</summary>
        internal static float RedBurstCooldown => redBurstCooldown.value;

        internal static void Initialize()
        {
            ConfigPanel panel = PluginConfigurator.Create(Plugin.Name, Plugin.Guid).rootPanel;
            fireInterval = new FloatField(panel, "Grenade fire interval (seconds)", nameof(FireInterval), 0.5f);
            bluePointSize = new FloatField(panel, "Blue hook point size", nameof(BluePointSize), 1.5f);
            eyeHeightScaling = new BoolField(panel, "Scale launch speed by eye height", nameof(EyeHeightScaling), true);
            jackhammerGrenadeDamage = new FloatField(panel, "Jackhammer grenade damage", nameof(JackhammerGrenadeDamage), 5f);
            jackhammerGrenadeSelfDamage = new FloatField(panel, "Jackhammer grenade self damage", nameof(JackhammerGrenadeSelfDamage), 30f);
            redBurstShotCount = new IntField(panel, "Red burst shot count", nameof(RedBurstShotCount), 4);
            redBurstDuration = new FloatField(panel, "Red burst duration (seconds)", nameof(RedBurstDuration), 0.6f);
            redBurstCooldown = new FloatField(panel, "Red burst cooldown (seconds)", nameof(RedBurstCooldown), 2f);
        }
    }
}
