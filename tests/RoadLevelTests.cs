using System.Linq;
using UnityEngine;
using Xunit;

public class RoadLevelTests {
    [Fact]
    public void The_road_is_built_from_its_blocks_with_the_chosen_car() {
        var car = RoadScene.Load(carID: 1, mapID: 2);

        var blocks = RoadScene.Blocks();
        Assert.Equal(new[] { "Start", "Pizza" }, blocks.Take(2));
        Assert.StartsWith("Road_", blocks[2]);
        Assert.StartsWith("Event_", blocks[3]);
        Assert.StartsWith("Road_", blocks[4]);
        Assert.NotEqual(blocks[2], blocks[4]);
        Assert.Equal("End", blocks[5]);
        var x = Object.FindObjectOfType<MapGenerator2>().transform.Cast<Transform>().Select(t => t.position.x);
        Assert.Equal(new[] { 0f, 10f, 10f, 20f, 30f, 40f }, x);
        Assert.Equal("map 1/2", Object.FindObjectOfType<MapGenerator2>().SelectedMap.name);
        Assert.Single(GameObject.Find("RandomEvent").transform.Cast<Transform>());

        Assert.Equal("Pelleteuse(Clone)", car.name);
        Assert.Equal(RoadScene.Start, car.transform.position);
        Assert.Same(car.transform, Camera.main.GetComponent<FollowCamera>().target);
        Assert.True(car.isPlayer);
        Assert.Null(GameObject.Find("Car in the scene"));
        Assert.All(Object.FindObjectsOfType<ZippyTerrain2D>(), z => Assert.Equal(1, z.groundCreations));
        Assert.Equal(4, GameObject.Find("Paralax").transform.childCount);
        Assert.Equal("LD/Minigames/Pizza", SaveParams.Instance.currentMinigamePath);
        Assert.Equal(1, SaveParams.Instance.lastCarID);

        Host.Run(5f);
        Assert.Equal(new[] { true, false }, Object.FindObjectOfType<MapGenerator2>().GetComponentsInChildren<ActivateOnDistance>(true).OrderBy(a => a.transform.position.x).Select(a => a.gameObject.activeSelf));
    }
}
