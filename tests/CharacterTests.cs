/*
 * Tests the "character" scene, rebuilt before each test. It covers camera-relative walking and
 * smooth turning, a jump's height and landing, and where the foot IK goals and pelvis go. The feet
 * and pelvis are checked against the ground and, with the floor inactive, against the animated
 * pose.
 */
using UnityEngine;
using Xunit;
using static ButtonsTests;

public class CharacterTests
{
    public CharacterTests() => Scenes.Build("character");

    private static CharacterMovement Character => Find("character").GetComponent<CharacterMovement>();

    private static Animator Animator => Find("character").GetComponent<Animator>();

    [Fact]
    public void WalksRelativeToTheCameraAndTurnsSmoothly()
    {
        // Turning the camera 90 degrees about y makes forward input carry the character along +x,
        // which the position and yaw checks below confirm.
        Find("camera").rotation = Quaternion.Euler(0, 90, 0);
        Scenes.Run("5 Vertical=1");
        Assert.InRange(Find("character").eulerAngles.y, 1, 80);
        Scenes.Run("55 Vertical=1");
        Assert.InRange(Find("character").position.x, 3.8f, 4.1f);
        Assert.Equal(0, Find("character").position.z, 3);
        Assert.Equal(90, Find("character").eulerAngles.y, 0);
        Assert.True(Animator.GetFloat("Movement") > 0.9f);
        Scenes.Run("30");
        Assert.True(Animator.GetFloat("Movement") < 0.1f);
    }

    [Fact]
    public void JumpRisesAboutOneAndAHalfJumpHeightsAndLands()
    {
        Scenes.Run("10");
        Scenes.Run("1 Jump");
        Assert.False(Character.enableFeetIK);
        var highest = 0f;
        for (var frame = 0; frame < 80; frame++)
        {
            Scenes.Run("1");
            // Heights are measured above 0.3, the y the character stands at before and after the
            // jump.
            highest = System.MathF.Max(highest, Find("character").position.y - 0.3f);
        }
        Assert.InRange(highest, 1.4f, 1.55f);
        Assert.Equal(0.3f, Find("character").position.y, 3);
        // Feet IK is off while the character is in the air and back on after it lands.
        Assert.True(Character.enableFeetIK);
    }

    [Fact]
    public void FeetGoalsStandOnTheGroundAndThePelvisComesDown()
    {
        Scenes.Run("30");
        // The left foot goal sits at 0.3 and the right at 0, so each goal follows the ground under
        // its own foot.
        Assert.Equal(0.3f, Animator.GetIKPosition(AvatarIKGoal.LeftFoot).y, 2);
        Assert.Equal(0, Animator.GetIKPosition(AvatarIKGoal.RightFoot).y, 2);
        Assert.Equal(1.0f, Animator.bodyPosition.y, 2);
    }

    [Fact]
    public void FootWithNoGroundKeepsTheAnimatedPose()
    {
        GameObject.Find("floor").SetActive(false);
        Scenes.Run("30");
        Assert.Equal(Find("RightFoot").position, Animator.GetIKPosition(AvatarIKGoal.RightFoot));
        Assert.Equal(Find("Hips").position, Animator.bodyPosition);
    }
}
