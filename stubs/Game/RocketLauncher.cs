// Stand-in for the game's rocket launcher: Fire1 shoots a rocket when the cooldown allows, and
// each variant has its alternate fire: 0 toggles the rocket freeze, 1 charges and fires the
// cannonball, 2 sprays napalm while fuel lasts.
using UnityEngine;
using UnityEngine.UI;

public class WeaponIdentifier : MonoBehaviour
{
    /// <summary>True on the second copy of a dual-wielded weapon.</summary>
    public bool duplicate;
}

public class RocketLauncher : MonoBehaviour
{
    public const float CannonballChargeTime = 4f;
    public const float NapalmFuelTime = 2f;

    public int variation;
    public float rateOfFire = 1f;

    private float cooldown;
    private WeaponIdentifier wid;
    private AudioSource shotSound;
    private Image timerMeter;
    private RectTransform timerArm;
    private AudioSource timerWindupSound;

    /// <summary>The launcher's parts are found by their names below it.</summary>
    private void Awake()
    {
        wid = GetComponent<WeaponIdentifier>();
        shotSound = GetComponent<AudioSource>();
        timerMeter = transform.Find("Timer")?.GetComponent<Image>();
        timerArm = transform.Find("Timer/Arm") as RectTransform;
        timerWindupSound = transform.Find("Windup")?.GetComponent<AudioSource>();
    }

    private void OnEnable() { }

    private void Update()
    {
        cooldown = Mathf.MoveTowards(cooldown, 0f, Time.deltaTime);
        PlayerInput input = MonoSingleton<InputManager>.Instance.InputSource;
        WeaponCharges charges = MonoSingleton<WeaponCharges>.Instance;
        if (input.Fire1.IsPressed && cooldown <= 0f) Shoot();
        if (variation == 0)
        {
            if (input.Fire2.WasPerformedThisFrame) charges.rocketFrozen = !charges.rocketFrozen;
            if (timerMeter != null) timerMeter.fillAmount = charges.rocketFreezeTime / 5f;
        }
        else if (variation == 1)
        {
            charges.rocketCannonballCharge = Mathf.MoveTowards(charges.rocketCannonballCharge, 1f, Time.deltaTime / CannonballChargeTime);
            if (input.Fire2.WasPerformedThisFrame && charges.rocketCannonballCharge >= 1f)
            {
                ShootCannonball();
                charges.rocketCannonballCharge = 0f;
            }
            if (timerMeter != null) timerMeter.fillAmount = charges.rocketCannonballCharge;
        }
        else if (variation == 2)
        {
            if (input.Fire2.IsPressed && charges.rocketNapalmFuel > 0f)
            {
                charges.rocketNapalmFuel = Mathf.MoveTowards(charges.rocketNapalmFuel, 0f, Time.deltaTime / NapalmFuelTime);
                ShootNapalm();
            }
            if (timerMeter != null) timerMeter.fillAmount = charges.rocketNapalmFuel;
        }
    }

    /// <summary>Fires a rocket from the muzzle along the launcher's forward.</summary>
    public void Shoot()
    {
        GameObject rocket = new GameObject("Rocket");
        rocket.transform.position = transform.position;
        rocket.transform.rotation = transform.rotation;
        rocket.AddComponent<SphereCollider>().radius = 0.25f;
        rocket.AddComponent<MeshRenderer>();
        Rigidbody body = rocket.AddComponent<Rigidbody>();
        body.useGravity = false;
        Grenade grenade = rocket.AddComponent<Grenade>();
        grenade.rocket = true;
        grenade.sourceWeapon = gameObject;
        cooldown = ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown ? 0f : rateOfFire;
        if (shotSound != null) shotSound.Play();
        MonoSingleton<CameraController>.Instance.CameraShake(0.75f);
        Clunk();
    }

    public void ShootCannonball()
    {
        GameObject ball = new GameObject("Cannonball");
        ball.transform.position = transform.position;
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<Rigidbody>().velocity = transform.forward * 50f;
        MonoSingleton<CameraController>.Instance.CameraShake(1f);
    }

    private void ShootNapalm()
    {
        GameObject napalm = new GameObject("Napalm");
        napalm.transform.position = transform.position;
        napalm.AddComponent<Rigidbody>().velocity = transform.forward * 30f;
        Destroy(napalm, 1f);
    }

    private void Clunk()
    {
        AudioSource clunk = transform.Find("Clunk")?.GetComponent<AudioSource>();
        if (clunk != null) clunk.Play();
    }
}
