/*
 * Checks the "baked" scene, which the constructor rebuilds before each test: a spawner's clones
 * and their stop in a trigger, and a spider that input walks, turns and lifts onto a wall's top.
 * Find comes from ButtonsTests through the static import. The two helper properties read the
 * clones and the spider's animator parameter.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ButtonsTests;

public class BakedTests
{
    public BakedTests() => Scenes.Build("baked");

    private static SpiderMovement[] Copies => Object.FindObjectsOfType<SpiderMovement>().Where(s => s.name == "baked_spider(Clone)").ToArray();

    private static float SpiderMovement => Find("spider").GetComponent<Animator>().GetFloat("spider_movement");

    [Fact]
    public void SpawnerMakesThreeCopiesEachTurnedFiveDegreesMore()
    {
        Scenes.Run("1");
        // Yaw is rounded to three places so that float noise in eulerAngles does not break the
        // exact match with 0, 5 and 10.
        Assert.Equal(new[] { 0f, 5, 10 }, Copies.Select(c => (float)System.Math.Round(c.transform.eulerAngles.y, 3)));
        Assert.All(Copies, c => Assert.True(c.walkForwards));
    }

    [Fact]
    public void CopiesStopInTheTrigger()
    {
        Scenes.Run("30");
        var positions = Copies.Select(c => c.transform.position).ToArray();
        Assert.All(Copies, c => Assert.False(c.walkForwards));
        Assert.All(positions, p => Assert.InRange(p.z, 1.5f, 2));
        Scenes.Run("30");
        // A second run must leave every clone exactly where it stopped.
        Assert.Equal(positions, Copies.Select(c => c.transform.position));
    }

    [Fact]
    public void InputWalksTurnsAndClimbsOntoTheWallsTop()
    {
        Scenes.Run("20 Vertical=1");
        Assert.Equal(new Vector3(0, 0, 4 / 3f), Find("spider").position);
        Assert.True(SpiderMovement > 0.4f);
        Scenes.Run("70 Vertical=1");
        Assert.Equal(2, Find("spider").position.y, 3);
        Assert.True(Find("spider").position.z > 3);
        Scenes.Run("30 Horizontal=1");
        Assert.Equal(20, Find("spider").eulerAngles.y, 1);
    }

    [Fact]
    public void WithoutInputTheSpiderStaysPut()
    {
        Scenes.Run("10 Vertical=1");
        Scenes.Run("5");
        var position = Find("spider").position;
        Scenes.Run("60");
        Assert.Equal(position, Find("spider").position);
        Assert.True(SpiderMovement < 0.01f);
    }
}
