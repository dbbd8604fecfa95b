// A small working replacement for the settings-menu library (PluginConfigurator): a plug-in's
// menu is a root panel of typed fields, each with a guid and a live value that the menu (here,
// the host) changes.
using System.Collections.Generic;
using System.Linq;
using PluginConfig.API.Fields;

namespace PluginConfig.API
{
    public class PluginConfigurator
    {
        private static readonly Dictionary<string, PluginConfigurator> menus = new Dictionary<string, PluginConfigurator>();

        private PluginConfigurator(string displayName, string guid)
        {
            this.displayName = displayName;
            this.guid = guid;
            rootPanel = new ConfigPanel();
        }

        public string displayName { get; }
        public string guid { get; }
        public ConfigPanel rootPanel { get; }

        /// <summary>Makes the plug-in's menu, in place of any it had before.</summary>
        public static PluginConfigurator Create(string displayName, string guid) =>
            menus[guid] = new PluginConfigurator(displayName, guid);

        /// <summary>The menu of the plug-in with this guid, or null.</summary>
        public static PluginConfigurator Find(string guid) => menus.TryGetValue(guid, out PluginConfigurator menu) ? menu : null;
    }

    public class ConfigPanel
    {
        internal readonly List<ConfigField> fields = new List<ConfigField>();

        public IReadOnlyList<ConfigField> Fields => fields;

        public ConfigField GetField(string guid) => fields.FirstOrDefault(field => field.guid == guid);
    }
}

namespace PluginConfig.API.Fields
{
    public abstract class ConfigField
    {
        protected ConfigField(ConfigPanel parentPanel, string displayName, string guid)
        {
            this.displayName = displayName;
            this.guid = guid;
            parentPanel.fields.Add(this);
        }

        public string displayName { get; }
        public string guid { get; }
    }

    public class FloatField : ConfigField
    {
        public float value;

        public FloatField(ConfigPanel parentPanel, string displayName, string guid, float defaultValue)
            : base(parentPanel, displayName, guid) { value = defaultValue; }
    }

    public class IntField : ConfigField
    {
        public int value;

        public IntField(ConfigPanel parentPanel, string displayName, string guid, int defaultValue)
            : base(parentPanel, displayName, guid) { value = defaultValue; }
    }

    public class BoolField : ConfigField
    {
        public bool value;

        public BoolField(ConfigPanel parentPanel, string displayName, string guid, bool defaultValue)
            : base(parentPanel, displayName, guid) { value = defaultValue; }
    }
}
