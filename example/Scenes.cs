/*
 * Builds one of four test scenes in code and drives it frame by frame from input lines. Build
 * clears the player loop, resets the observer and calls a scene builder, which creates objects and
 * components, fills their private fields through reflection and sets the describe closure (Buttons
 * also sets observe). Run then sets the input axes, presses names on the first frame, steps the
 * loop once per frame and calls observe after each step. The closures capture the scene's objects,
 * so Describe reads their current state, and it can only be called after a successful Build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host's part: builds each scene in code the way Unity's scene loading would (private
/// [SerializeField] fields set by reflection), feeds the player's input and runs frames.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These names must match the cases in Build's switch; the usage message lists them.
    /// </summary>
    public static readonly string[] Names = { "character", "spider", "baked", "buttons" };

    /// <summary>
    /// Set by every scene builder; it is left null until a scene has been built.
    /// </summary>
    private static Func<IEnumerable<string>> describe;
    /// <summary>
    /// Called after each frame by Run. Only Buttons sets it, which is why Build nulls it first, so
    /// an earlier scene's observer never runs in a new one.
    /// </summary>
    private static Action observe;

    /// <summary>Empties the player and builds the named scene; false for an unknown name.</summary>
    public static bool Build(string scene)
    {
        PlayerLoop.Clear();
        observe = null;
        switch (scene)
        {
            case "buttons": Buttons(); break;
            case "spider": Spider(); break;
            case "baked": Baked(); break;
            case "character": Character(); break;
            default: return false;
        }
        // Added after the scene's own objects, for every known scene.
        new GameObject("quit_manager").AddComponent<QuitManager>();
        return true;
    }

    /// <summary>
    /// One input line, "FRAMES [Name=value]... [Name]...": runs FRAMES frames holding each axis at
    /// its value (the others at 0) and pressing each bare name in the first frame.
    /// </summary>
    public static void Run(string line)
    {
        // RemoveEmptyEntries lets repeated spaces pass, so words[0] is always the frame count and
        // the rest are axes or presses.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var frames = int.Parse(words[0], CultureInfo.InvariantCulture);
        // Only these two axes are set to 0 before the line's own values; a Name=value pair below
        // then overrides them.
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        // Only words with exactly one '=' count as axes. For example, "10 Horizontal=1 Jump" holds
        // Horizontal at 1 for ten frames and presses Jump once, and "a=b=c" is ignored.
        foreach (var axis in words.Skip(1).Select(word => word.Split('=')).Where(pair => pair.Length == 2))
        {
            Input.SetAxis(axis[0], float.Parse(axis[1], CultureInfo.InvariantCulture));
        }
        // Stops early once something sets PlayerLoop.quit, so the remaining frames of the line are
        // dropped.
        for (var frame = 0; frame < frames && !PlayerLoop.quit; frame++)
        {
            if (frame == 0)
            {
                // Presses are made only before the first Step of the line, so they reach that one
                // frame.
                words.Skip(1).Where(word => !word.Contains('=')).ToList().ForEach(Input.Press);
            }
            PlayerLoop.Step();
            // Runs after the step, so observers see each frame's final state.
            observe?.Invoke();
        }
    }

    /// <summary>The state that the scene's jobs change, one short line per object.</summary>
    public static IEnumerable<string> Describe() => describe();

    /// <summary>
    /// Reads any instance field by name, public or private, from the object's runtime type. An
    /// unknown name gives a null FieldInfo, and the call then fails, as does a cast to the wrong T.
    /// </summary>
    public static T Get<T>(object owner, string field) => (T)Field(owner.GetType(), field).GetValue(owner);

    /// <summary>
    /// Public fields of base types are found, but private fields declared on a base type are not.
    /// </summary>
    private static FieldInfo Field(Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// Looks the fields up on the static type T, not the runtime type, and returns the component so
    /// that a call like var walk = Set(AddComponent...) can chain.
    /// </summary>
    private static T Set<T>(T component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            Field(typeof(T), field).SetValue(component, value);
        }
        return component;
    }

    private static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var made = new GameObject(name);
        // The parent is set before the position, so the position given is a world position.
        made.transform.SetParent(parent);
        made.transform.position = position;
        return made;
    }

    private static BoxCollider Box(string name, Vector3 min, Vector3 max, int layer = 0, bool isTrigger = false)
    {
        // The centre is the box's midpoint and its size is the extent. For example, the spider
        // floor from (-10,-1,-10) to (10,0,30) is centred at (0,-0.5,10) with size (20,1,40).
        var box = Make(name, (min + max) / 2).AddComponent<BoxCollider>();
        box.gameObject.layer = layer;
        box.size = max - min;
        box.isTrigger = isTrigger;
        return box;
    }

    /// <summary>Joints at the given points, each the child of the one before and facing the next along +Z.</summary>
    private static Transform[] Chain(Transform parent, string name, params Vector3[] points)
    {
        var joints = new Transform[points.Length];
        for (var i = 0; i < points.Length; i++)
        {
            // Joint 0 hangs from the given parent and each later joint from the one before, so
            // turning a joint carries the rest of the chain.
            joints[i] = Make(name + i, points[i], i == 0 ? parent : joints[i - 1]).transform;
            // Each joint is turned before its child exists, so no child is carried by it. The last
            // joint copies the rotation of the one before, so a chain needs at least two points.
            joints[i].rotation = i + 1 < points.Length ? Quaternion.LookRotation(points[i + 1] - points[i], Vector3.up) : joints[i - 1].rotation;
        }
        return joints;
    }

    private static Animator AddAnimator(GameObject owner, params (string state, float seconds)[] states)
    {
        var animator = owner.AddComponent<Animator>();
        // Duplicate state names make ToDictionary throw.
        animator.states = states.ToDictionary(s => s.state, s => s.seconds);
        return animator;
    }

    // The states an animator has played, a restart counting as a new one.
    private static Action Played(Animator animator, List<string> played)
    {
        // Starts below any normalizedTime, so the first reading never counts as a restart; the
        // first state is caught by played.Count == 0.
        var last = -1f;
        return () =>
        {
            var time = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // A state is recorded when it differs from the last one recorded, or when its time
            // went backwards. Playing "hand_lift" again from 0 after it reached 0.8 therefore adds
            // a second "hand_lift".
            if (animator.currentState != null && (played.Count == 0 || played[^1] != animator.currentState || time < last))
            {
                played.Add(animator.currentState);
            }
            last = time;
        };
    }

    private static void Buttons()
    {
        // Four buttons 0.1 apart at x = 0.05, 0.15, 0.25 and 0.35. The hand starts at (0.25, 1.2,
        // 0.45), 0.05 short of button 2.
        var buttons = Enumerable.Range(0, 4).Select(i => Make("button" + i, new Vector3(0.05f + 0.1f * i, 1.2f, 0.5f)).transform).ToArray();

        var ikCharacter = new GameObject("ik_character");
        var ikAnimator = AddAnimator(ikCharacter, ("hand_lift", 0.5f), ("hand_lower", 0.5f));
        var arm = Chain(ikCharacter.transform, "arm", new Vector3(0.2f, 1.5f, 0), new Vector3(0.35f, 1.15f, 0.15f), new Vector3(0.25f, 1.2f, 0.45f));
        // The IK target starts at the hand, and ik_origin below keeps that start point as a
        // separate, unparented object.
        var target = Make("ik_target", arm[2].position).transform;
        var rig = Make("rig", Vector3.zero, ikCharacter.transform).AddComponent<Fabrik2>();
        // The rig starts with IK off.
        Set(rig, ("chainRoot", arm[0]), ("chainLeaf", arm[2]), ("target", target),
            ("pole", Make("pole", new Vector3(0.8f, 1.0f, 0), ikCharacter.transform).transform), ("enableIk", false));
        var ikPress = Set(ikCharacter.AddComponent<ik_press_button>(), ("target", target), ("origin", Make("ik_origin", arm[2].position).transform),
            ("buttons", buttons), ("Rig", rig.transform), ("hand_r", arm[2]));

        var animCharacter = Make("anim_character", new Vector3(2, 0, 0));
        // The animation-only character has an extra button_hit state between lift and lower.
        var animAnimator = AddAnimator(animCharacter, ("hand_lift", 0.5f), ("button_hit", 0.4f), ("hand_lower", 0.5f));
        var animPress = animCharacter.AddComponent<press_button>();

        List<string> ikPlayed = new List<string>(), animPlayed = new List<string>(), pressed = new List<string>();
        var ikObserve = Played(ikAnimator, ikPlayed);
        var animObserve = Played(animAnimator, animPlayed);
        // -1 means no button is reached.
        var atButton = -1;
        observe = () =>
        {
            ikObserve();
            animObserve();
            // A button counts as reached when it lies within 0.0011 of the hand. It is logged only
            // on arrival, so staying does not add entries, while leaving and coming back adds one
            // again.
            var reached = Array.FindIndex(buttons, button => Vector3.Distance(button.position, arm[2].position) <= 0.0011f);
            if (reached >= 0 && reached != atButton)
            {
                pressed.Add(reached.ToString());
            }
            atButton = reached;
        };
        describe = () => new[]
        {
            $"ik_character: {State(ikAnimator)} idle={Get<bool>(ikPress, "idle")} played={string.Join(",", ikPlayed)}",
            $"  rig: enableIk={rig.enableIk} target={target.position} hand={arm[2].position} elbow={arm[1].position} pressed={string.Join(",", pressed)}",
            $"anim_character: {State(animAnimator)} idle={Get<bool>(animPress, "idle")} played={string.Join(",", animPlayed)}",
        };
    }

    private static void Spider()
    {
        // Layer 6 is the ground for both boxes. The raised box is 0.3 higher and begins at z =
        // 2.5, so walking forward meets a step.
        Box("floor", new Vector3(-10, -1, -10), new Vector3(10, 0, 30), 6);
        Box("raised", new Vector3(-10, -1, 2.5f), new Vector3(10, 0.3f, 30), 6);
        var body = Make("spider", Vector3.zero);
        var walk = body.AddComponent<movement>();
        body.AddComponent<TriggerControl>();
        var collider = body.AddComponent<BoxCollider>();
        collider.size = new Vector3(0.6f, 0.3f, 0.8f);
        collider.center = new Vector3(0, 0.6f, 0);
        // The ray origins sit 1.095 up and 0.3 ahead of the body, as children, so they move and
        // turn with it.
        var rays = Make("rays", new Vector3(0, 1.095f, 0.3f), body.transform);
        string[] corners = { "fl", "fr", "bl", "br" };
        var legs = new Dictionary<string, (Transform tip, TargetLogic target)>();
        foreach (var corner in corners)
        {
            // The first letter gives the z sign and the second the x sign; for example, "br" gives
            // x = 1 and z = -1.
            float x = corner[1] == 'l' ? -1 : 1, z = corner[0] == 'f' ? 1 : -1;
            // Hip at (0.3x, 0.6, 0.3z), knee at (0.75x, 1, 0.75z), foot on the ground at (x, 0,
            // z).
            var bones = Chain(body.transform, "leg_" + corner, new Vector3(0.3f * x, 0.6f, 0.3f * z), new Vector3(0.75f * x, 1, 0.75f * z), new Vector3(x, 0, z));
            // The ray target starts 0.3 further along z than the foot.
            var rayTarget = Make("ray_target_" + corner, new Vector3(x, 0, z + 0.3f)).transform;
            Set(Make("ray_" + corner, rays.transform.position + new Vector3(x, 0, z), rays.transform).AddComponent<RayLogic>(), ("TargetPos", rayTarget));
            var target = Make("target_" + corner, new Vector3(x, 0, z)).AddComponent<TargetLogic>();
            Set(target, ("RayTarget", rayTarget), ("DistanceThreshold", 0.8f));
            var ik = bones[2].gameObject.AddComponent<FabrikIk>();
            ik.Target = target.transform;
            // The pole is 2 above the foot and is a child of the body, so it follows the body.
            ik.Pole = Make("pole_" + corner, new Vector3(x, 2, z), body.transform).transform;
            legs[corner] = (bones[2], target);
        }
        // Each pair is a leg and its diagonal partner, and the leg's OppositeDiagonal receives the
        // two legs of the other diagonal. For example, fl with br gives fr and bl.
        foreach (var (corner, other) in new[] { ("fl", "br"), ("br", "fl"), ("fr", "bl"), ("bl", "fr") })
        {
            var diagonal = corners.Where(c => c != corner && c != other).Select(c => legs[c].target.gameObject).ToList();
            Set(legs[corner].target, ("OppositeDiagonal", diagonal));
        }
        Set(walk, ("flLeg", legs["fl"].target.transform), ("frLeg", legs["fr"].target.transform), ("blLeg", legs["bl"].target.transform),
            ("brLeg", legs["br"].target.transform), ("rays", rays.transform), ("walkForwards", true));
        // A thin trigger slab across z 5 to 5.5, past the start of the raised ground.
        Box("trigger", new Vector3(-10, -1, 5), new Vector3(10, 3, 5.5f), 0, true);
        var camera = Make("camera", Vector3.zero).AddComponent<FollowDolly>();
        Set(camera, ("dolly", body.transform));
        describe = () => new[]
        {
            $"spider: position={body.transform.position} euler={body.transform.eulerAngles} walkForwards={walk.walkForwards}",
        }.Concat(corners.Select(c => $"  leg {c}: target={legs[c].target.transform.position} tip={legs[c].tip.position}"))
            .Append($"camera: {camera.transform.position}");
    }

    private static SpiderMovement BakedSpider(string name, Vector3 position)
    {
        var spider = Make(name, position);
        // The components are added here by hand, since the stub's RequireComponent adds nothing.
        spider.AddComponent<CharacterController>();
        spider.AddComponent<Animator>();
        spider.AddComponent<TriggerControlBaked>();
        return spider.AddComponent<SpiderMovement>();
    }

    private static void Baked()
    {
        Box("floor", new Vector3(-50, -1, -50), new Vector3(50, 0, 50));
        Box("wall", new Vector3(-4, 0, 3), new Vector3(4, 2, 15), 6);
        BakedSpider("spider", Vector3.zero);
        var prefab = BakedSpider("baked_spider", new Vector3(10, 0, 0));
        prefab.walkForwards = true;
        // Kept inactive so it neither runs nor shows up in FindObjectsOfType; the stub's
        // Instantiate makes active copies of it.
        prefab.gameObject.SetActive(false);
        var spawner = Make("spawner", new Vector3(10, 0, 0)).AddComponent<Spawner>();
        spawner.prefab = prefab.gameObject;
        spawner.SpawnCount = 3;
        // Trigger box from x 7 to 14 and z 1.5 to 2, near the spawner.
        Box("trigger", new Vector3(7, -1, 1.5f), new Vector3(14, 2, 2), 0, true);
        // Lists every active SpiderMovement in the order its component was added, so spawned
        // copies appear after the two built here.
        describe = () => UnityEngine.Object.FindObjectsOfType<SpiderMovement>().Select(spider =>
            $"{spider.name}: position={spider.transform.position} yaw={Number(spider.transform.eulerAngles.y)} walkForwards={spider.walkForwards} " +
            $"spider_movement={Number(spider.GetComponent<Animator>().GetFloat("spider_movement"))}");
    }

    private static void Character()
    {
        Box("floor", new Vector3(-20, -1, -20), new Vector3(20, 0, 20), 3);
        // The step covers x < 0. The character starts on it at x = -0.05, 0.05 from its edge, with
        // the floor and step both on layer 3.
        Box("step", new Vector3(-20, 0, -20), new Vector3(0, 0.3f, 20), 3);
        var cam = Make("camera", new Vector3(0, 2, -4)).transform;
        var character = Make("character", new Vector3(-0.05f, 0.3f, 0));
        var controller = character.AddComponent<CharacterController>();
        var animator = character.AddComponent<Animator>();
        foreach (var (bone, position) in new[] { (HumanBodyBones.Hips, new Vector3(0, 1, 0)), (HumanBodyBones.LeftFoot, new Vector3(-0.15f, 0, 0)), (HumanBodyBones.RightFoot, new Vector3(0.15f, 0, 0)) })
        {
            // The bones are placed relative to the character with TransformPoint and parented to
            // it; for example, Hips at world (-0.05, 1.3, 0).
            animator.bones[bone] = Make(bone.ToString(), character.transform.TransformPoint(position), character.transform).transform;
        }
        // The mask 1 << 3 = 8 selects layer 3, the layer of the floor and the step.
        var walk = Set(character.AddComponent<CharacterMovement>(), ("cam", cam), ("environmentLayer", (LayerMask)(1 << 3)));
        describe = () => new[]
        {
            $"character: position={character.transform.position} yaw={Number(character.transform.eulerAngles.y)} isGrounded={controller.isGrounded} " +
            $"enableFeetIK={walk.enableFeetIK} Movement={Number(animator.GetFloat("Movement"))}",
            $"  feet IK: left={animator.GetIKPosition(AvatarIKGoal.LeftFoot)} right={animator.GetIKPosition(AvatarIKGoal.RightFoot)} body={animator.bodyPosition}",
            $"cursor: {Cursor.lockState}",
        };
    }

    private static string State(Animator animator) =>
        $"state={animator.currentState ?? "-"} t={Number(animator.GetCurrentAnimatorStateInfo(0).normalizedTime)}";

    /// <summary>
    /// Two decimals in the invariant culture, so the output does not depend on the machine's
    /// locale.
    /// </summary>
    private static string Number(float value) => value.ToString("F2", CultureInfo.InvariantCulture);
}
