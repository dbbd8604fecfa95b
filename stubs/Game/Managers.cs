// Stand-ins for the game's small managers that the plug-in reads: input, weapon charges, prefs,
// save slots, the camera, the object tracker, the leaderboard and the No Weapon Cooldown cheat.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One input action; the host presses and releases it between frames.</summary>
public class InputActionState
{
    private bool pressed;
    private int pressedOnFrame = -1;

    public bool IsPressed => pressed;
    public bool WasPerformedThisFrame => pressed && pressedOnFrame == Time.frameCount;

    /// <summary>A press is performed on the next frame that runs.</summary>
    public void Set(bool down)
    {
        if (down && !pressed) pressedOnFrame = Time.frameCount + 1;
        pressed = down;
    }
}

public class PlayerInput
{
    public InputActionState Fire1 { get; } = new InputActionState();
    public InputActionState Fire2 { get; } = new InputActionState();
}

public class InputManager : MonoSingleton<InputManager>
{
    public PlayerInput InputSource = new PlayerInput();
}

public class WeaponCharges : MonoSingleton<WeaponCharges>
{
    public float rocketCannonballCharge = 1f;
    public float rocketFreezeTime = 5f;
    public bool rocketFrozen;
    public float rocketNapalmFuel = 1f;
}

public class PrefsManager : MonoSingleton<PrefsManager>
{
    private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

    public int GetInt(string key, int fallback = 0) => ints.TryGetValue(key, out int value) ? value : fallback;
    public void SetInt(string key, int value) => ints[key] = value;
}

public static class GameProgressSaver
{
    public static int currentSlot { get; set; }
}

public class CameraController : MonoSingleton<CameraController>
{
    /// <summary>How much the camera is shaking; the host reads it and calms it.</summary>
    public float cameraShaking;

    public void CameraShake(float shakeAmount) => cameraShaking = Mathf.Max(cameraShaking, shakeAmount);
}

public class ObjectTracker : MonoSingleton<ObjectTracker>
{
    /// <summary>The grenade that the object hit belongs to, if any.</summary>
    public Grenade GetGrenade(Transform target) => target != null ? target.GetComponentInParent<Grenade>() : null;
}

public class LeaderboardController : MonoSingleton<LeaderboardController>
{
    public readonly List<int> submittedWaves = new List<int>();

    public void SubmitCyberGrindScore(int wave) => submittedWaves.Add(wave);
}

namespace ULTRAKILL.Cheats
{
    public static class NoWeaponCooldown
    {
        public static bool NoCooldown { get; set; }
    }
}
