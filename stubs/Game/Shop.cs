// Stand-ins for the game's shop terminal: the weapon setter that rebuilds the equipped weapons,
// a pressable button, and a variant's entry with its native off/on equip toggle.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GunSetter : MonoSingleton<GunSetter>
{
    public readonly List<RocketLauncher> rocketLaunchers = new List<RocketLauncher>();

    /// <summary>The variant that the player chose to hold.</summary>
    public int heldVariant;

    /// <summary>
    /// Draws the held variant when it is equipped, else the first equipped one, and puts the
    /// others away.
    /// </summary>
    public void ResetWeapons(bool firstTime)
    {
        PrefsManager prefs = MonoSingleton<PrefsManager>.Instance;
        List<RocketLauncher> equipped = rocketLaunchers.FindAll(launcher => prefs.GetInt("weapon.rock" + launcher.variation, 1) > 0);
        RocketLauncher drawn = equipped.Find(launcher => launcher.variation == heldVariant) ?? equipped.FirstOrDefault();
        foreach (RocketLauncher launcher in rocketLaunchers) launcher.gameObject.SetActive(launcher == drawn);
    }
}

public class ControllerPointer : MonoBehaviour
{
    public UnityEvent OnPressed { get; } = new UnityEvent();
}

public class VariationInfo : MonoBehaviour
{
    private static readonly string[] StatusTexts = { "UNEQUIPPED", "EQUIPPED", "ALTERNATE" };

    public string weaponName;
    public GameObject orderButtons;
    public Image icon;
    public string equipStatusText;

    private int equipStatus;
    private GunSetter gs;

    /// <summary>Every button of the entry toggles the variant between off and equipped.</summary>
    private void Start()
    {
        gs = MonoSingleton<GunSetter>.Instance;
        equipStatus = MonoSingleton<PrefsManager>.Instance.GetInt("weapon." + weaponName, 1);
        SetEquipStatusText(equipStatus);
        foreach (ControllerPointer button in GetComponentsInChildren<ControllerPointer>(true))
        {
            button.OnPressed.AddListener(ToggleEquip);
        }
    }

    private void ToggleEquip()
    {
        equipStatus = equipStatus == 0 ? 1 : 0;
        MonoSingleton<PrefsManager>.Instance.SetInt("weapon." + weaponName, equipStatus);
        SetEquipStatusText(equipStatus);
        gs.ResetWeapons(false);
    }

    private void SetEquipStatusText(int status) => equipStatusText = StatusTexts[Mathf.Clamp(status, 0, 2)];
}
