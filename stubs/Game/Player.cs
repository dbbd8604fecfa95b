// Stand-ins for the game's player: NewMovement (collider, ground check, health, GetHurt), the
// hook arm (whiplash) and its hook points, and the Jackhammer.
using UnityEngine;

public class GroundCheck
{
    public bool onGround = true;
}

public class NewMovement : MonoSingleton<NewMovement>
{
    public Collider playerCollider;
    public GroundCheck gc = new GroundCheck();
    public int hp = 100;

    public void GetHurt(int damage, bool invincible)
    {
        hp = Mathf.Clamp(hp - damage, 0, 100);
    }
}

/// <summary>A point that the whiplash pulls the player to.</summary>
public class HookPoint : MonoBehaviour { }

public class ShotgunHammer : MonoBehaviour { }

/// <summary>
/// The whiplash. The host throws it at a target; on the next physics step it pulls a grenade there
/// to the player and explodes it, or pulls the player to a hook point there.
/// </summary>
public class HookArm : MonoBehaviour
{
    public Transform target;

    public void FixedUpdate()
    {
        if (target == null) return;
        Transform caught = target;
        target = null;
        NewMovement player = MonoSingleton<NewMovement>.Instance;
        Grenade grenade = MonoSingleton<ObjectTracker>.Instance.GetGrenade(caught);
        if (grenade != null)
        {
            grenade.transform.position = player.transform.position;
            grenade.Explode();
        }
        else if (caught.GetComponent<HookPoint>() != null)
        {
            player.transform.position = caught.position;
        }
    }
}
