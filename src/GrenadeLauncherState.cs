/*
 * Keeps each save slot's Grenade Launcher loadout in a JSON file and builds it from the older
 * BepInEx config the first time. Load reads the JSON beside the config. If that file is missing,
 * unreadable or yields null, it parses the old config's [Loadout] section instead. It then records
 * the path and writes the file at once. GetSlot finds or creates a slot's entry. Save rewrites the
 * whole state, and it writes nothing until Load has set the path.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GrenadeLauncherMod;

/// <summary>
/// One save slot's choices. LegacyEnabled is the single on/off flag used before per-variant
/// choices, and Migrated decides whether it or the Blue, Green and Red flags apply.
/// </summary>
[Serializable]
internal sealed class SlotLoadoutState
{
    public int Slot;
    public bool LegacyEnabled;
    public bool Migrated;
    public bool Blue;
    public bool Green;
    public bool Red;

    /// <summary>
    /// Variation 0 reads Blue and 1 reads Green; any other value, such as 5 or -1, reads Red.
    /// </summary>
    internal bool GetVariant(int variation) => variation == 1 ? Green : variation == 0 ? Blue : Red;
    /// <summary>
    /// Unlike GetVariant, values outside 0 to 2 are ignored here rather than written to Red.
    /// </summary>
    internal void SetVariant(int variation, bool value)
    {
        if (variation == 0) Blue = value;
        else if (variation == 1) Green = value;
        else if (variation == 2) Red = value;
    }
}

[Serializable]
internal sealed class GrenadeLauncherState
{
    /// <summary>
    /// GetSlot matches entries by Slot, so list order carries no meaning.
    /// </summary>
    public List<SlotLoadoutState> Slots = new List<SlotLoadoutState>();
    public int BalanceDefaultsVersion;
    public int VisualCalibrationDefaultsVersion;

    /// <summary>
    /// Kept out of the JSON; Load assigns it after deserializing.
    /// </summary>
    [NonSerialized]
    private string statePath;

    internal static GrenadeLauncherState Load(string oldConfigPath)
    {
        // Example: the state is kept in telralia.ultrakill.grenadelauncher.state.json beside the
        // BepInEx config file, or in Paths.ConfigPath when that path has no directory.
        string path = Path.Combine(Path.GetDirectoryName(oldConfigPath) ?? Paths.ConfigPath, Plugin.Guid + ".state.json");
        GrenadeLauncherState result = null;
        // Read or parse failures are logged and handled like a missing file, so the old config is
        // imported instead.
        try { if (File.Exists(path)) result = JsonUtility.FromJson<GrenadeLauncherState>(File.ReadAllText(path)); }
        catch (Exception e) { Plugin.LogSource?.LogWarning("Could not read Grenade Launcher internal state: " + e.Message); }
        if (result == null)
        {
            result = new GrenadeLauncherState();
            result.ImportOldConfig(oldConfigPath);
        }
        result.statePath = path;
        // Saving right away creates the JSON on the first run, so later loads read it and skip the
        // import.
        result.Save();
        return result;
    }

    internal SlotLoadoutState GetSlot(int slot)
    {
        // Null entries are skipped; if two entries share a slot number, the first one wins.
        SlotLoadoutState existing = Slots.FirstOrDefault(item => item != null && item.Slot == slot);
        if (existing != null) return existing;
        // A missing slot is appended with every flag false, so callers never get null; it is
        // written only when Save runs.
        existing = new SlotLoadoutState { Slot = slot };
        Slots.Add(existing);
        return existing;
    }

    internal void Save()
    {
        if (string.IsNullOrEmpty(statePath)) return;
        try { File.WriteAllText(statePath, JsonUtility.ToJson(this, true)); }
        catch (Exception e) { Plugin.LogSource?.LogWarning("Could not save Grenade Launcher internal state: " + e.Message); }
    }

    private void ImportOldConfig(string oldConfigPath)
    {
        if (!File.Exists(oldConfigPath)) return;
        try
        {
            string currentSection = string.Empty;
            foreach (string rawLine in File.ReadAllLines(oldConfigPath))
            {
                string line = rawLine.Trim();
                // A bracketed line switches the section, e.g. "[Loadout]" sets currentSection to
                // "Loadout".
                if (line.StartsWith("[") && line.EndsWith("]")) { currentSection = line.Substring(1, line.Length - 2); continue; }
                if (currentSection != "Loadout" || !line.Contains("=")) continue;
                string[] parts = line.Split(new[] { '=' }, 2);
                string key = parts[0].Trim();
                // Lines whose value is not a bool, or whose key lacks the SaveSlot prefix, are
                // skipped.
                if (!bool.TryParse(parts[1].Trim(), out bool value) || !key.StartsWith("SaveSlot")) continue;
                int slotStart = "SaveSlot".Length;
                // Example: in "SaveSlot3RocketVariant1UsesGrenadeLauncher" the first U, R or P
                // after index 8 is the 'R' at 9, so the slot text is "3"; "SaveSlotUses..." gives
                // nextKind 8 and is skipped.
                int nextKind = key.IndexOfAny(new[] { 'U', 'R', 'P' }, slotStart);
                if (nextKind <= slotStart || !int.TryParse(key.Substring(slotStart, nextKind - slotStart), out int slot)) continue;
                SlotLoadoutState loadout = GetSlot(slot);
                // A key with no RocketVariant number, such as "SaveSlot0UsesGrenadeLauncher", sets
                // the legacy flag.
                if (key.EndsWith("UsesGrenadeLauncher"))
                {
                    if (key.Contains("RocketVariant0")) loadout.Blue = value;
                    else if (key.Contains("RocketVariant1")) loadout.Green = value;
                    else if (key.Contains("RocketVariant2")) loadout.Red = value;
                    else loadout.LegacyEnabled = value;
                }
                else if (key.EndsWith("PerVariantLoadoutMigrated")) loadout.Migrated = value;
            }
        }
        catch (Exception e) { Plugin.LogSource?.LogWarning("Could not migrate old Grenade Launcher loadout config: " + e.Message); }
    }
}
