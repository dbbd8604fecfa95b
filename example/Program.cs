// The host's part: loads the plug-in as the mod loader would, builds a level, and reads one
// command a line from standard input, printing what a player would notice.
using BepInEx;
using GrenadeLauncherMod;
using PluginConfig.API;
using PluginConfig.API.Fields;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

const string Usage = "commands: slot N | equip V | hold fire1|fire2 | release fire1|fire2 | wait SECONDS | terminal V next|previous | ground on|off | hit | shoot | hammer | saw | whip [point] | cheat on|off | submit | set GUID VALUE | status | quit";
// Numbers are parsed in the invariant culture, so "0.5" reads the same whatever the system locale
// is.
CultureInfo invariant = CultureInfo.InvariantCulture;

// The first command-line argument, if given, is the config folder; otherwise a BepInEx/config
// folder under the working directory is used.
Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
// The folder is made before the plug-in is added below, because adding a component runs its Awake
// at once.
Directory.CreateDirectory(Paths.ConfigPath);
GameObject loader = new GameObject("BepInEx Manager");
// The plug-in lives on the loader object, so destroying that object on quit is what unloads it.
loader.AddComponent<Plugin>();
Level level = Level.Build();
// A bare object with no components. Its only use is as the source weapon of the saw command's
// explosion.
GameObject hammerSaw = new GameObject("Hammer Saw");

// Holds everything already reported. Add returns false for a repeat, and the filters in Frames
// rely on that, so each grenade, explosion or named object is reported once in the whole run.
HashSet<Object> seen = new HashSet<Object>();
// Holds the lines gathered while one command runs. They are printed and cleared after each
// command.
List<string> noticed = new List<string>();
List<AudioSource> heard = new List<AudioSource>();
// Muted sources are not collected, so they are never reported.
AudioSource.Played += source => { if (!source.mute) heard.Add(source); };
Console.WriteLine("Grenade Launcher example: the level is ready, rocket launcher variant 0 drawn. " + Usage);

string line;
// Runs until quit or the end of standard input.
while ((line = Console.ReadLine()) != null)
{
    // Repeated spaces give no empty words, and a blank line is skipped.
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0) continue;
    // Health and position are taken before the command, so the report below shows only what the
    // command changed.
    int hpBefore = level.Player.hp;
    Vector3 placeBefore = level.Player.transform.position;
    if (word[0] == "quit")
    {
        Object.Destroy(loader);
        // One frame is stepped after the Destroy, before the unload is reported.
        FrameDriver.Step();
        Console.WriteLine("The plug-in is unloaded.");
        break;
    }
    // An unknown command or a bad argument prints the usage, and the report below still runs.
    if (!Run(word)) Console.WriteLine(Usage);
    // What the command changed, as the player notices it.
    Frames(0f);
    if (level.Camera.cameraShaking > 0f) Console.WriteLine("The camera shakes.");
    // Cleared after each report, so a shake is told once, by the command whose frames set it.
    level.Camera.cameraShaking = 0f;
    // Damage is the drop in hp: going from 100 to 65 prints "You take 35 damage (hp 65)."
    if (level.Player.hp != hpBefore) Console.WriteLine($"You take {hpBefore - level.Player.hp} damage (hp {level.Player.hp}).");
    if (level.Player.transform.position != placeBefore) Console.WriteLine($"You are pulled to {level.Player.transform.position}.");
    noticed.AddRange(heard.Select(source => $"Sound: {source.clip?.name} (pitch {source.pitch:0.##})."));
    heard.Clear();
    // Equal lines are merged in order of first appearance: three "A rocket is fired." lines print
    // once as "A rocket is fired. x3".
    foreach (string thing in noticed.GroupBy(n => n).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key)) Console.WriteLine(thing);
    noticed.Clear();
}

bool Run(string[] word)
{
    // A missing argument becomes an empty string, which fails to parse, so number is false.
    string arg = word.Length > 1 ? word[1] : "";
    bool number = float.TryParse(arg, NumberStyles.Float, invariant, out float value);
    // Only whole numbers from 0 to 2 name a variant: "1" gives 1, while "1.5" or "3" give -1,
    // which the guards below reject.
    int variant = number && value >= 0 && value <= 2 && value % 1 == 0 ? (int)value : -1;
    // Every command that acts on a projectile uses the last grenade or rocket that
    // FindObjectsOfType returns, or null when none is out.
    Grenade newest = Object.FindObjectsOfType<Grenade>().LastOrDefault();
    // A case whose when guard fails falls through to the later labels; if nothing matches, Run
    // returns false.
    switch (word[0])
    {
        // Any whole number is taken as the save slot, negative ones included.
        case "slot" when number && value % 1 == 0:
            GameProgressSaver.currentSlot = (int)value;
            return true;
        case "equip" when variant >= 0:
            // The preference defaults to 1, so a variant never set at the terminal counts as
            // equipped; a value of 0 or less refuses to draw it.
            if (level.Prefs.GetInt("weapon.rock" + variant, 1) <= 0) Console.WriteLine($"Variant {variant} is not equipped at the terminal.");
            else level.Equip(variant);
            return true;
        // hold presses the chosen fire button and release lets it go, until the next such command.
        case "hold" or "release" when arg is "fire1" or "fire2":
            (arg == "fire1" ? level.Input.Fire1 : level.Input.Fire2).Set(word[0] == "hold");
            return true;
        // Negative times are refused; wait 0 still steps one frame.
        case "wait" when number && value >= 0:
            Frames(value);
            return true;
        case "terminal" when variant >= 0 && word.Length > 2 && word[2] is "next" or "previous":
            level.ShopWindow.SetActive(true);
            // The plug-in finds an opened window within a second.
            Frames(1.1f);
            string button = word[2] == "next" ? "Next Button" : "Previous Button";
            // The press is invoked straight from the button's ControllerPointer, found under the
            // entry by the path that Level builds.
            level.Entries[variant].transform.Find("Equipment/Buttons/" + button).GetComponent<ControllerPointer>().OnPressed.Invoke();
            Frames(0f);
            VariationInfo entry = level.Entries[variant];
            Console.WriteLine($"rock{variant}: {entry.equipStatusText}, order buttons {(entry.orderButtons.activeSelf ? "shown" : "hidden")}, icon {entry.icon.rectTransform.sizeDelta} at {entry.icon.rectTransform.anchoredPosition}.");
            return true;
        case "ground" when arg is "on" or "off":
            level.Player.gc.onGround = arg == "on";
            return true;
        // This guard must stay above the unguarded hit, shoot and hammer cases, because they use
        // newest without a null check.
        case "hit" or "shoot" or "hammer" when newest == null:
            Console.WriteLine("No grenade or rocket is out.");
            return true;
        case "hit":
            // The grenade is carried straight ahead to the wall's face and touches it there.
            Vector3 at = newest.transform.position;
            // Only z changes, so the grenade keeps its height and sideways offset.
            newest.transform.position = new Vector3(at.x, at.y, level.Wall.bounds.min.z);
            FrameDriver.Contact(newest.gameObject, level.Wall);
            Frames(0f);
            // newest is tested again because the frame after the contact may have destroyed it; a
            // kinematic body is reported as stuck.
            if (newest != null && newest.rb.isKinematic) Console.WriteLine("The grenade sticks to the wall.");
            return true;
        case "shoot":
            Transform eye = level.Camera.transform;
            GameObject beam = new GameObject("Revolver Beam");
            beam.transform.position = eye.position;
            // The beam starts at the camera and points at the grenade; it acts in the frame
            // stepped after the command.
            beam.transform.rotation = Quaternion.LookRotation(newest.transform.position - eye.position);
            beam.AddComponent<RevolverBeam>();
            return true;
        case "hammer":
            newest.GrenadeBeam(level.Player.playerCollider.bounds.center, level.Hammer.gameObject);
            Frames(0f);
            // Last() takes the last beam found as the one just made, and throws if there is none.
            RevolverBeam made = Object.FindObjectsOfType<RevolverBeam>().Last();
            Console.WriteLine($"The beam hits enemies for {made.enemyDamageOverride:0.##} and reports hitter '{made.hitterOverride}'.");
            return true;
        case "saw":
            Explosion saw = new GameObject("Explosion").AddComponent<Explosion>();
            // The bare Hammer Saw object is given as the source weapon, the explosion counts as a
            // rocket explosion, and it collides with the player where the player stands.
            saw.sourceWeapon = hammerSaw;
            saw.rocketExplosion = true;
            saw.transform.position = level.Player.transform.position;
            saw.Collide(level.Player.playerCollider);
            return true;
        case "whip":
            // "whip point" aims at an active object named Blue Hook Point; a plain "whip" aims at
            // the newest grenade or rocket.
            Transform target = arg == "point" ? GameObject.Find("Blue Hook Point")?.transform : newest?.transform;
            if (target == null)
            {
                Console.WriteLine(arg == "point" ? "There is no hook point." : "No grenade or rocket is out.");
                return true;
            }
            level.HookArm.target = target;
            Frames(0f);
            if (arg != "point" && newest != null)
            {
                // Ending up within 2 units of the player after one frame counts as being pulled
                // in.
                bool pulled = Vector3.Distance(newest.transform.position, level.Player.transform.position) < 2f;
                Console.WriteLine(pulled ? "The whiplash pulls it to you." : "The whiplash cannot take it.");
            }
            return true;
        case "cheat" when arg is "on" or "off":
            // The cheat is a static switch; while it is on, a launcher shot sets no cooldown.
            ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown = arg == "on";
            return true;
        case "submit":
            // The count of submitted waves is compared before and after submitting 30, to tell
            // whether the score went through.
            int before = level.Leaderboard.submittedWaves.Count;
            level.Leaderboard.SubmitCyberGrindScore(30);
            Console.WriteLine(level.Leaderboard.submittedWaves.Count > before ? "Cyber Grind score submitted." : "Cyber Grind score not submitted.");
            return true;
        case "set" when word.Length > 2:
            // An unknown plug-in or field id leaves field null, and the switch below turns that
            // into false.
            ConfigField field = PluginConfigurator.Find(Plugin.Guid)?.rootPanel.GetField(arg);
            // Each arm assigns only when the text parses as the field's type; other text, or a
            // field of another type, makes set false and the usage is printed.
            bool set = field switch
            {
                FloatField f when float.TryParse(word[2], NumberStyles.Float, invariant, out float v) => (f.value = v) == v,
                IntField i when int.TryParse(word[2], NumberStyles.Integer, invariant, out int n) => (i.value = n) == n,
                BoolField b when bool.TryParse(word[2], out bool on) => (b.value = on) == on,
                _ => false,
            };
            // The text is echoed as typed, not read back from the field.
            if (set) Console.WriteLine($"{field.displayName} = {word[2]}");
            return set;
        case "status":
            Status();
            return true;
    }
    return false;
}

// Steps frames for the seconds (at least one frame), noting every grenade, rocket and explosion
// that appears.
void Frames(float seconds)
{
    // passed == 0 forces one frame even for 0 seconds. The 1e-4 margin absorbs float drift in the
    // 1/60 steps, so 1 second steps 60 frames rather than 61, and 1.1 seconds steps 66.
    for (float passed = 0f; passed == 0f || passed < seconds - 1e-4f; passed += 1f / 60f)
    {
        FrameDriver.Step();
        // Using seen.Add as the filter keeps only the grenades not reported before.
        foreach (Grenade grenade in Object.FindObjectsOfType<Grenade>().Where(seen.Add))
        {
            string[] parts = grenade.GetComponents<Component>().Select(c => c.GetType().Name).ToArray();
            // Parts are told apart by type name; a grenade carrying neither named part is reported
            // as a rocket.
            noticed.Add(parts.Contains("BlueHookDeliveryProjectile") ? "A blue point flies out."
                : parts.Contains("GrenadeLauncherProjectile") ? "A grenade is fired." : "A rocket is fired.");
        }
        foreach (Explosion explosion in Object.FindObjectsOfType<Explosion>().Where(seen.Add)) noticed.Add($"Explosion at {explosion.transform.position}.");
        // seen.Add comes last in the condition, so objects with other names are never stored.
        foreach (Transform made in Object.FindObjectsOfType<Transform>().Where(t => t.name is "Cannonball" or "Blue Hook Point" or "Napalm" && seen.Add(t)))
        {
            noticed.Add(made.name == "Cannonball" ? "A cannonball is fired." : made.name == "Napalm" ? "Napalm sprays." : $"A blue hook point appears at {made.position}.");
        }
    }
}

void Status()
{
    // The drawn launcher is the first one whose own object is active; if there is none, the line
    // says "no launcher".
    RocketLauncher launcher = level.Launchers.FirstOrDefault(l => l.gameObject.activeSelf);
    int drawn = launcher != null ? launcher.variation : -1;
    Console.WriteLine($"Save slot {GameProgressSaver.currentSlot}; {(launcher != null ? $"variant {launcher.variation}" : "no launcher")} drawn; hp {level.Player.hp}; standing at {level.Player.transform.position}; on the ground: {level.Player.gc.onGround}.");
    // The ?. stops the chain when no launcher is drawn, leaving dial null so the dial text is
    // skipped.
    UnityEngine.UI.Image dial = launcher?.transform.Find("Timer").GetComponent<UnityEngine.UI.Image>();
    if (dial != null) Console.Write($"Dial {dial.fillAmount:0.##}, arm at {launcher.transform.Find("Timer/Arm").localRotation.eulerAngles.z:0}°; ");
    Console.WriteLine($"Napalm fuel {level.Charges.rocketNapalmFuel:0.##}; cannonball charge {level.Charges.rocketCannonballCharge:0.##}; No Weapon Cooldown {(ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown ? "on" : "off")}.");
    // Shows up to three grenades and rockets: the last ones FindObjectsOfType returns, in reverse
    // order.
    foreach (Grenade grenade in Object.FindObjectsOfType<Grenade>().Reverse().Take(3))
    {
        Rigidbody body = grenade.rb;
        // A kinematic body is shown as stuck; any other body is shown with its velocity.
        Console.WriteLine($"{(grenade.rocket ? "Rocket" : "Grenade")} at {grenade.transform.position}" + (body.isKinematic ? ", stuck." : $", moving {body.velocity}."));
    }
    GameObject point = GameObject.Find("Blue Hook Point");
    if (point != null) Console.WriteLine($"Blue hook point at {point.transform.position}, size {point.transform.localScale.x:0.##}.");
    foreach (ConfigField field in PluginConfigurator.Find(Plugin.Guid).rootPanel.Fields)
    {
        // Field types other than float, int and bool print an empty value.
        object setting = field switch { FloatField f => f.value, IntField i => i.value, BoolField b => b.value, _ => null };
        Console.WriteLine($"  {field.guid} = {setting}");
    }
}
