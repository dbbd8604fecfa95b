// Stand-ins for the game's projectiles: Grenade (which also flies as a rocket), the revolver beam
// and the explosion, with the custom gravity toggle.
using UnityEngine;

public class CustomGravity : MonoBehaviour
{
    public bool useGravity = true;
}

public static class RigidbodyExtensions
{
    public static void SetGravityMode(this Rigidbody rb, bool useGravity) => rb.useGravity = useGravity;
}

public class Grenade : MonoBehaviour
{
    public const float RocketSpeed = 60f;

    public Rigidbody rb;
    public bool rocket;
    public GameObject sourceWeapon;
    public string hitterWeapon;

    private void Awake() => rb = GetComponent<Rigidbody>();

    /// <summary>A rocket flies straight along its forward.</summary>
    private void FixedUpdate()
    {
        if (rocket && rb != null) rb.velocity = transform.forward * RocketSpeed;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (rocket) Explode();
    }

    /// <summary>Turns the grenade into a beam toward the point, carrying its hitter.</summary>
    public void GrenadeBeam(Vector3 targetPoint, GameObject newSourceWeapon)
    {
        GameObject beamObject = new GameObject("Grenade Beam");
        beamObject.transform.position = transform.position;
        beamObject.transform.rotation = Quaternion.LookRotation(targetPoint - transform.position);
        RevolverBeam beam = beamObject.AddComponent<RevolverBeam>();
        beam.sourceWeapon = newSourceWeapon;
        beam.hitterOverride = hitterWeapon;
        Destroy(gameObject);
    }

    public void Explode(bool big = false, bool harmless = false, bool super = false, float sizeMultiplier = 1f, bool ultrabooster = false, GameObject exploderWeapon = null, bool fup = false)
    {
        Explosion explosion = new GameObject("Explosion").AddComponent<Explosion>();
        explosion.transform.position = transform.position;
        explosion.sourceWeapon = sourceWeapon;
        explosion.rocketExplosion = rocket;
        Destroy(gameObject);
    }
}

/// <summary>
/// A hitscan beam along its forward. On Start it executes its hits: the player is hurt by ten
/// times its damage, grenades it crosses explode, and anything else stops it.
/// </summary>
public class RevolverBeam : MonoBehaviour
{
    public const float Range = 200f;

    public GameObject sourceWeapon;
    public string hitterOverride;
    public float damage = 1f;
    public float enemyDamageOverride;

    private void Start() => ExecuteHits();

    private void ExecuteHits()
    {
        foreach (RaycastHit hit in Physics.RaycastAll(transform.position, transform.forward, Range))
        {
            Grenade grenade = hit.collider.GetComponentInParent<Grenade>();
            if (grenade != null) grenade.Explode();
            else if (hit.collider.CompareTag("Player")) MonoSingleton<NewMovement>.Instance.GetHurt(Mathf.RoundToInt(damage * 10f), true);
            else break;
        }
    }
}

public class Explosion : MonoBehaviour
{
    public const int PlayerDamage = 50;

    public GameObject sourceWeapon;
    public bool rocketExplosion;
    public int playerDamageOverride = -1;

    /// <summary>Hurts the player it reaches by the override when one is set, else by its own damage.</summary>
    public void Collide(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        MonoSingleton<NewMovement>.Instance.GetHurt(playerDamageOverride >= 0 ? playerDamageOverride : PlayerDamage, true);
    }
}
