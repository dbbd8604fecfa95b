// Stand-in for a level of the game: builds the scene that the example and the tests share. The
// player stands at the origin with the camera 2.5 above its feet and the three rocket launcher
// variants in hand (variant 0 drawn), a wall 20 ahead, the whiplash, the Jackhammer, and the
// shop's "Rocket Launcher Window" (closed) with its entries rock0..rock2.
using UnityEngine;
using UnityEngine.UI;

public class Level
{
    public NewMovement Player;
    public CameraController Camera;
    public PlayerInput Input;
    public WeaponCharges Charges;
    public PrefsManager Prefs;
    public LeaderboardController Leaderboard;
    public GunSetter Guns;
    public RocketLauncher[] Launchers = new RocketLauncher[3];
    public Collider Wall;
    public HookArm HookArm;
    public ShotgunHammer Hammer;
    public GameObject ShopWindow;
    public VariationInfo[] Entries = new VariationInfo[3];

    public static Level Build()
    {
        Level level = new Level();
        GameObject managers = new GameObject("Managers");
        level.Input = managers.AddComponent<InputManager>().InputSource;
        level.Charges = managers.AddComponent<WeaponCharges>();
        level.Prefs = managers.AddComponent<PrefsManager>();
        level.Leaderboard = managers.AddComponent<LeaderboardController>();
        managers.AddComponent<ObjectTracker>();

        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(0f, 1f, 0f);
        player.transform.localScale = new Vector3(1f, 2f, 1f);
        level.Player = player.AddComponent<NewMovement>();
        level.Player.playerCollider = player.AddComponent<Collider>();

        GameObject camera = Child(player.transform, "Main Camera", new Vector3(0f, 1.5f, 0f));
        level.Camera = camera.AddComponent<CameraController>();
        level.HookArm = Child(camera.transform, "Hook Arm", Vector3.zero).AddComponent<HookArm>();
        GameObject guns = Child(camera.transform, "Guns", new Vector3(0.5f, -0.5f, 1f));
        level.Guns = guns.AddComponent<GunSetter>();
        level.Hammer = Child(guns.transform, "Jackhammer", Vector3.zero).AddComponent<ShotgunHammer>();
        for (int variant = 0; variant < 3; variant++)
        {
            GameObject launcher = Child(guns.transform, "Rocket Launcher " + variant, Vector3.zero);
            launcher.SetActive(false);
            launcher.AddComponent<WeaponIdentifier>();
            Sound(launcher, "Rocket Shot");
            Child(launcher.transform, "Timer", Vector3.zero).AddComponent<Image>();
            Child(launcher.transform.Find("Timer"), "Arm", Vector3.zero);
            Sound(Child(launcher.transform, "Windup", Vector3.zero), "Windup").playOnAwake = true;
            Sound(Child(launcher.transform, "Clunk", Vector3.zero), "Clunk");
            level.Launchers[variant] = launcher.AddComponent<RocketLauncher>();
            level.Launchers[variant].variation = variant;
            level.Guns.rocketLaunchers.Add(level.Launchers[variant]);
        }
        level.Equip(0);

        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.name = "Wall";
        wall.transform.position = new Vector3(0f, 2.5f, 20f);
        wall.transform.localScale = new Vector3(30f, 10f, 1f);
        level.Wall = wall.GetComponent<Collider>();

        level.ShopWindow = new GameObject("Rocket Launcher Window");
        level.ShopWindow.SetActive(false);
        for (int variant = 0; variant < 3; variant++)
        {
            GameObject entry = Child(level.ShopWindow.transform, "rock" + variant, Vector3.zero);
            Child(entry.transform, "Equipment/Equipment Status", Vector3.zero).AddComponent<ControllerPointer>();
            Child(entry.transform, "Equipment/Buttons/Previous Button", Vector3.zero).AddComponent<ControllerPointer>();
            Child(entry.transform, "Equipment/Buttons/Next Button", Vector3.zero).AddComponent<ControllerPointer>();
            VariationInfo info = entry.AddComponent<VariationInfo>();
            info.weaponName = "rock" + variant;
            info.orderButtons = Child(entry.transform, "Order Buttons", Vector3.zero);
            info.icon = Child(entry.transform, "Icon", Vector3.zero).AddComponent<Image>();
            level.Entries[variant] = info;
        }
        return level;
    }

    /// <summary>Holds the variant: it is drawn if equipped at the terminal.</summary>
    public RocketLauncher Equip(int variant)
    {
        Guns.heldVariant = variant;
        Guns.ResetWeapons(false);
        return Launchers[variant];
    }

    /// <summary>Makes the object at the path below the parent, with the parts of the path that are missing.</summary>
    private static GameObject Child(Transform parent, string path, Vector3 localPosition)
    {
        foreach (string name in path.Split('/'))
        {
            Transform next = parent.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.SetParent(parent, false);
            }
            parent = next;
        }
        parent.localPosition = localPosition;
        return parent.gameObject;
    }

    private static AudioSource Sound(GameObject owner, string clip)
    {
        AudioSource source = owner.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = clip };
        return source;
    }
}
