/*
 * BepInEx entry point that loads the saved loadout state, applies every Harmony patch in the
 * assembly and hosts the runtime components on a hidden object kept across scenes. Patches ask
 * IsGrenadeModeEnabled, which looks up the current save slot and uses LegacyEnabled until that
 * slot is migrated, then the per-variant flag. Changing a variant first copies the legacy flag to
 * all three variants. OnDestroy removes the patches and resets the static contexts.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using UnityEngine;

namespace GrenadeLauncherMod;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency("com.eternalUnion.pluginConfigurator", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("ali.uk.conductionfix", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "telralia.ultrakill.grenadelauncher";
    public const string Name = "Grenade Launcher";
    public const string Version = "2.0.2";

    internal static Plugin Instance { get; private set; }
    internal static ManualLogSource LogSource { get; private set; }
    private GrenadeLauncherState state;
    internal GrenadeLauncherState State => state;
    private Harmony harmony;
    private GameObject runtimeHost;

    internal bool IsGrenadeModeEnabled(int variation)
    {
        if (variation < 0 || variation > 2) return false;
        // A negative current slot is treated as slot 0.
        int slot = Math.Max(0, GameProgressSaver.currentSlot);
        SlotLoadoutState loadout = GetSlotState(slot);
        if (!loadout.Migrated) return loadout.LegacyEnabled;
        return loadout.GetVariant(variation);
    }

    internal bool IsGrenadeModeEnabled(RocketLauncher launcher)
    {
        if (launcher == null) return false;
        // An external integration's answer takes precedence over the saved slot setting.
        if (GrenadeLauncherIntegration.TryGetExternalGrenadeMode(launcher, out bool externalValue)) return externalValue;
        return IsGrenadeModeEnabled(launcher.variation);
    }

    internal bool AnyGrenadeModeEnabled
    {
        get
        {
            int slot = Math.Max(0, GameProgressSaver.currentSlot);
            SlotLoadoutState loadout = GetSlotState(slot);
            if (!loadout.Migrated) return loadout.LegacyEnabled;
            return loadout.GetVariant(0) || loadout.GetVariant(1) || loadout.GetVariant(2);
        }
    }

    internal void SetGrenadeModeEnabled(int variation, bool enabled)
    {
        if (variation < 0 || variation > 2) return;
        int slot = Math.Max(0, GameProgressSaver.currentSlot);
        // Migrating first keeps the other variants at the legacy value. Example: LegacyEnabled
        // true, then SetGrenadeModeEnabled(2, false) gives Blue true, Green true and Red false.
        EnsureVariantMigration();
        GetSlotState(slot).SetVariant(variation, enabled);
        state.Save();
    }

    internal void EnsureVariantMigration()
    {
        int slot = Math.Max(0, GameProgressSaver.currentSlot);
        SlotLoadoutState loadout = GetSlotState(slot);
        if (loadout.Migrated) return;
        bool old = loadout.LegacyEnabled;
        // Copies the single legacy flag to variants 0, 1 and 2.
        for (int variant = 0; variant < 3; variant++) loadout.SetVariant(variant, old);
        loadout.Migrated = true;
        state.Save();
        Logger.LogInfo("Migrated the old all-rocket loadout to per-variant Grenade Launcher choices for save slot " + slot + ".");
    }

    private SlotLoadoutState GetSlotState(int slot) => state.GetSlot(Math.Max(0, slot));
    private void Awake()
    {
        Instance = this;
        LogSource = Logger;
        // State is loaded before patching, so it exists by the time any patch queries grenade
        // mode.
        state = GrenadeLauncherState.Load(Config.ConfigFilePath);
        PluginSettings.Initialize();

        harmony = new Harmony(Guid);
        harmony.PatchAll(typeof(Plugin).Assembly);

        runtimeHost = new GameObject("Grenade Launcher Runtime");
        DontDestroyOnLoad(runtimeHost);
        // Hidden and never saved with a scene; DontDestroyOnLoad keeps the components alive across
        // scene loads.
        runtimeHost.hideFlags = HideFlags.HideAndDontSave;
        runtimeHost.AddComponent<TerminalIntegration>();
        runtimeHost.AddComponent<AlternateFireRuntime>();
        runtimeHost.AddComponent<WeaponVisualRuntime>();
        Logger.LogInfo("Grenade Launcher v" + Version + " loaded.");
    }

    private void OnDestroy()
    {
        harmony?.UnpatchSelf();
        // Static depth counters are cleared so a later load starts with no active context.
        GrenadeSpawnContext.Reset();
        GrenadeLauncherHookContext.Reset();
        AlternateFireRuntime.CleanupAll();
        TerminalIntegration.Cleanup();
        if (runtimeHost != null) Destroy(runtimeHost);
        // These are cleared only if they still refer to this instance.
        if (Instance == this) Instance = null;
        if (LogSource == Logger) LogSource = null;
    }
}
