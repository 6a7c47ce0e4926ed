/*
 * Tests the "buttons" scene: an arm rig solved toward a target with a pole, quitting on Escape,
 * and a two-press button sequence read back through Scenes.Describe. It also holds Find and
 * BendAngle, which the other test classes import statically. There is no constructor, so each test
 * builds its scene itself.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The player loop and the stand-in keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ButtonsTests
{
    public static Transform Find(string name) => GameObject.Find(name).transform;

    /// <summary>
    /// Turns on the rig's IK, places the target and pole, then runs "1" so that the arm is solved
    /// before the assertions read it.
    /// </summary>
    private static void EnabledRig(Vector3 target, Vector3 pole)
    {
        Find("rig").GetComponent<Fabrik2>().enableIk = true;
        Find("ik_target").position = target;
        Find("pole").position = pole;
        Scenes.Run("1");
    }

    // The angle between the joint and the pole, both seen along the line from root to leaf.
    public static float BendAngle(Transform root, Transform joint, Transform leaf, Vector3 pole)
    {
        // The plane passes through the root and has the root-to-leaf line as its normal.
        // Projecting the joint and the pole onto it and measuring both from the root gives their
        // angle around that line, so a small result puts the joint on the pole's side.
        var plane = new Plane(leaf.position - root.position, root.position);
        return Vector3.Angle(plane.ClosestPointOnPlane(joint.position) - root.position, plane.ClosestPointOnPlane(pole) - root.position);
    }

    [Fact]
    public void ArmReachesAButtonWithinTolerance()
    {
        Scenes.Build("buttons");
        EnabledRig(Find("button2").position, new Vector3(0.8f, 1, 0));
        Assert.True(Vector3.Distance(Find("arm2").position, Find("button2").position) <= 0.0011f);
    }

    [Fact]
    public void ArmOutOfReachLiesStraightTowardTheTarget()
    {
        var target = new Vector3(0.2f, 1.5f, 3);
        Scenes.Build("buttons");
        EnabledRig(target, new Vector3(0.8f, 1, 0));
        var toTarget = (target - Find("arm0").position).normalized;
        Assert.True(Vector3.Angle(Find("arm1").position - Find("arm0").position, toTarget) < 0.1f);
        Assert.True(Vector3.Angle(Find("arm2").position - Find("arm1").position, toTarget) < 0.1f);
    }

    [Fact]
    public void TargetNearerTheShoulderThanTheArmFoldsStillEndsTheFrame()
    {
        Scenes.Build("buttons");
        var target = Find("arm0").position + new Vector3(0, -0.05f, 0);
        // The test passes only if the solve returns within ten seconds, because Wait(10000) is
        // false otherwise.
        Assert.True(System.Threading.Tasks.Task.Run(() => EnabledRig(target, new Vector3(0.8f, 1, 0))).Wait(10000));
    }

    [Theory]
    [InlineData(-1f)]
    [InlineData(1f)]
    public void ElbowTurnsToThePolesSide(float side)
    {
        var pole = new Vector3(0.2f + side, 1.2f, 0.2f);
        Scenes.Build("buttons");
        EnabledRig(Find("button1").position, pole);
        Assert.True(BendAngle(Find("arm0"), Find("arm1"), Find("arm2"), pole) < 1);
    }

    [Fact]
    public void EscapeQuitsThePlayer()
    {
        Scenes.Build("buttons");
        Scenes.Run("1 Escape");
        Scenes.Run("5");
        Assert.True(PlayerLoop.quit);
        // Once quit is set, PlayerLoop.Step returns before counting a frame, so the frame count
        // stays at 1 through the later run of "5".
        Assert.Equal(1, Time.frameCount);
    }

    // P_KEY, a second P_KEY while the presses run, then long enough for both sequences to end.
    private static string[] PressTwice()
    {
        Scenes.Build("buttons");
        foreach (var line in new[] { "1 P_KEY", "90", "1 P_KEY", "400" })
        {
            Scenes.Run(line);
        }
        return Scenes.Describe().ToArray();
    }

    [Fact]
    public void IkHandPressesTheButtonsInSequenceOnce()
    {
        var state = PressTwice();
        // One lift and one lower show that the second press did not start a second sequence.
        Assert.Contains("idle=True played=hand_lift,hand_lower", state[0]);
        Assert.EndsWith("pressed=0,2,1,1,3,0,3", state[1]);
        Assert.Contains("enableIk=False", state[1]);
    }

    [Fact]
    public void AnimatedHandPlaysButtonHitSixTimesOnce()
    {
        var state = PressTwice();
        Assert.EndsWith("idle=True played=hand_lift," + string.Join(",", Enumerable.Repeat("button_hit", 6)) + ",hand_lower", state[2]);
    }
}
