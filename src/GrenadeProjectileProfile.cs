namespace GrenadeLauncherMod
{
    /// <summary>Which kind of shot made a launcher grenade.</summary>
    public enum GrenadeProjectileProfile
    {
        Primary,
        RedBurst,
        BlueHook,
    }
}
