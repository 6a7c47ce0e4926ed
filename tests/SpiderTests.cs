/*
 * Tests the "spider" scene, rebuilt before each test: the body walking forwards until a trigger
 * stops it, input moving and turning it, and the camera following it. It also tests the legs. Each
 * leg has three joints named by corner and index, solved by FabrikIk toward a target and bent
 * toward a pole. Rays set ray targets on the ground, and the leg targets step to them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static ButtonsTests;

public class SpiderTests
{
    private static readonly string[] Corners = { "fl", "fr", "bl", "br" };

    public SpiderTests() => Scenes.Build("spider");

    private static movement Body => Find("spider").GetComponent<movement>();

    [Fact]
    public void BodyWalksAlongZAndTiltsWhereTheGroundRises()
    {
        Scenes.Run("60");
        var body = Find("spider");
        Assert.Equal(0, body.position.x, 3);
        Assert.InRange(body.position.z, 1.9f, 2.1f);
        Assert.Equal(0, body.eulerAngles.y, 1);
        // The front legs stand on the raised part, so the body pitches nose up.
        Assert.InRange(body.eulerAngles.x, 340, 359);
    }

    [Fact]
    public void InputMovesAndTurnsTheBody()
    {
        // Switching walkForwards off leaves only the input to move the body.
        Body.walkForwards = false;
        Scenes.Run("30 Vertical=1");
        Assert.InRange(Find("spider").position.z, 0.9f, 1.1f);
        Scenes.Run("60 Horizontal=1");
        Assert.InRange(Find("spider").eulerAngles.y, 48, 52);
    }

    [Fact]
    public void TriggerStopsWalkingForwards()
    {
        Scenes.Run("180");
        var z = Find("spider").position.z;
        Assert.False(Body.walkForwards);
        Assert.InRange(z, 5, 5.5f);
        Scenes.Run("60");
        // After the trigger, the body must hold its z to three places through another "60" run.
        Assert.Equal(z, Find("spider").position.z, 3);
    }

    [Fact]
    public void CameraFollowsTheBody()
    {
        Scenes.Run("30");
        Assert.Equal(Find("spider").position, Find("camera").position);
    }

    [Fact]
    public void EachLegTipStandsOnItsTargetBentTowardItsPole()
    {
        Scenes.Run("60");
        foreach (var corner in Corners)
        {
            Assert.True(Vector3.Distance(Find("leg_" + corner + "2").position, Find("target_" + corner).position) < 0.01f);
            Assert.True(BendAngle(Find("leg_" + corner + "0"), Find("leg_" + corner + "1"), Find("leg_" + corner + "2"), Find("pole_" + corner).position) < 1);
        }
    }

    [Fact]
    public void LegOutOfReachLiesStraightTowardItsTarget()
    {
        Body.walkForwards = false;
        // The target is placed out of the leg's reach, so the tip and the knee must both lie on
        // the hip-to-target line within 0.1 degrees.
        Find("target_fl").position = new Vector3(-4, 0, 4);
        Scenes.Run("1");
        var hip = Find("leg_fl0").position;
        Assert.True(Vector3.Angle(Find("leg_fl2").position - hip, Find("target_fl").position - hip) < 0.1f);
        Assert.True(Vector3.Angle(Find("leg_fl1").position - hip, Find("target_fl").position - hip) < 0.1f);
    }

    [Fact]
    public void LegWithoutTargetIsLeftAsItIsUntilOneIsSet()
    {
        // With no target, the knee and tip keep their local positions. Setting a target again must
        // bring the tip to it within a single run.
        Find("leg_fl2").GetComponent<FabrikIk>().Target = null;
        var knee = Find("leg_fl1").localPosition;
        var tip = Find("leg_fl2").localPosition;
        Scenes.Run("30");
        Assert.Equal(knee, Find("leg_fl1").localPosition);
        Assert.Equal(tip, Find("leg_fl2").localPosition);
        Find("leg_fl2").GetComponent<FabrikIk>().Target = Find("target_fl");
        Scenes.Run("1");
        Assert.True(Vector3.Distance(Find("leg_fl2").position, Find("target_fl").position) < 0.01f);
    }

    [Fact]
    public void RaysPutTheirTargetsOnTheGroundAndAMissKeepsThem()
    {
        Scenes.Run("1");
        var ray = Find("ray_fr").position;
        // The hit puts the ray target at height 0, straight below the ray's origin. With the floor
        // inactive, the test expects the target to stay there.
        Assert.Equal(new Vector3(ray.x, 0, ray.z), Find("ray_target_fr").position);
        GameObject.Find("floor").SetActive(false);
        Scenes.Run("1");
        Assert.Equal(new Vector3(ray.x, 0, ray.z), Find("ray_target_fr").position);
    }

    [Fact]
    public void LegsStepInArcsToTheirRayTargetsOneDiagonalAtATime()
    {
        var last = Corners.ToDictionary(c => c, c => Find("target_" + c).position);
        var stepped = new HashSet<string>();
        var highest = 0f;
        for (var frame = 0; frame < 120; frame++)
        {
            Scenes.Run("1");
            var moving = Corners.Where(c => Find("target_" + c).position != last[c]).ToList();
            // Each frame, the moving targets must all belong to one diagonal pair, fl with br or
            // fr with bl. An empty list satisfies both checks, so frames with no step pass.
            Assert.True(moving.All(c => c == "fl" || c == "br") || moving.All(c => c == "fr" || c == "bl"), string.Join(",", moving));
            foreach (var corner in moving)
            {
                stepped.Add(corner);
                // Tracks how far a stepping target rises above its ray target. A rise over 0.2
                // shows the step follows an arc rather than sliding along the ground.
                highest = System.MathF.Max(highest, Find("target_" + corner).position.y - Find("ray_target_" + corner).position.y);
                last[corner] = Find("target_" + corner).position;
            }
        }
        Assert.Equal(4, stepped.Count);
        Assert.True(highest > 0.2f);
        Assert.True(Vector3.Distance(Find("target_bl").position, Find("ray_target_bl").position) <= 0.8f);
    }
}
