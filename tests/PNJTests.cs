/*
 * Runs three scenarios for a vehicle that a generator spawns when the scene starts, that a follow
 * trigger sets driving beside the player's car, and that a move trigger or the screen edge moves
 * on or removes. Each test builds its objects inside Start and takes one Host.Step so the
 * generator runs. It then teleports Car through MoveCar and simulates a tenth of a second so that
 * trigger enters and exits fire before the asserts. The random-pick test predicts the generator's
 * choice by replaying the random state held in SaveParams.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static RoadEventsScene;

public class PNJTests {
    // a follow trigger over x 15..25 and the marker kept between the car and the truck
    static void Followers(GameObject block, GeneratePNJ generator, out PNJFollowPlayer follower, out Transform between) {
        follower = Child(block, "Follow", new Vector3(20f, 0f), typeof(BoxCollider2D), typeof(PNJFollowPlayer)).GetComponent<PNJFollowPlayer>();
        follower.GetComponent<BoxCollider2D>().size = new Vector2(10f, 10f);
        follower.generator = generator;
        var marker = Child(block, "Between", Vector3.zero, typeof(SetPositionBetweenPlayerAndPNJ));
        marker.GetComponent<SetPositionBetweenPlayerAndPNJ>().pnjGenerator = generator;
        between = marker.transform;
    }

    /// <summary>
    /// Every position change in these tests goes through here, and the 0.1 s of simulation lets the
    /// physics step report the trigger enters and exits at the new spot.
    /// </summary>
    static void MoveCar(float x) {
        Car.transform.position = new Vector3(x, 0f);
        Host.Run(0.1f);
    }

    [Fact]
    public void The_car_brings_the_covered_truck_which_follows_it_then_speeds_off_the_screen() {
        GeneratePNJ generator = null;
        PNJFollowPlayer follower = null;
        Transform between = null;
        int raised = 0;
        Start(() => {
            var block = Root("Block", Vector3.zero);
            // Passing true here goes with the Body/Cache sprite being enabled below; the third
            // test leaves it out and finds that sprite disabled.
            generator = Generator(block, new Vector3(-1f, 0f), true);
            // Counting the event shows it was raised exactly once during the first step.
            generator.onPNJGenerated += () => raised++;
            Followers(block, generator, out follower, out between);
        });
        Host.Step();
        var truck = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        Assert.Equal(1, raised);
        Assert.Equal("Truck(Clone)", truck.name);
        Assert.True(truck.transform.Find("Body/Cache").GetComponent<SpriteRenderer>().enabled);
        Assert.True(truck.isPNJ);

        MoveCar(20f);
        Assert.True(truck.autoMove);
        Assert.Equal(follower.followSpeed, truck.moveDir);
        Host.Run(0.5f);
        // After half a second the marker must lie within 0.5 units of the car and truck midpoint:
        // with the car at x 20 and the truck at x 18, that means near x 19.
        Assert.True(Vector3.Distance(between.position, (Car.transform.position + truck.transform.position) / 2f) < 0.5f);

        // Leaving past the right edge at x 25 counts as a forward exit, and the truck then speeds
        // up beyond 3.
        MoveCar(30f);
        Assert.True(follower.exitedForward);
        Assert.True(truck.moveDir > 3f);
        // A camera at x 40 leaves the truck off screen; the next tick destroys it, and Unity's
        // overloaded == then reports it as null.
        Camera.main.transform.position = new Vector3(40f, 2f, -10f);
        Host.Run(0.1f);
        Assert.True(truck == null);
    }

    /// <summary>
    /// Replays the saved random state so the test can predict the generator's 0-or-1 pick, which
    /// indexes the names array below.
    /// </summary>
    static int Draw() {
        Random.state = SaveParams.Instance.randomSeed;
        return Random.Range(0, 2);
    }

    [Fact]
    public void Where_the_map_needs_no_cover_the_saved_random_state_picks_the_truck_until_the_manager_restarts() {
        GeneratePNJ first = null, second = null;
        Start(() => {
            var map = Root("Map", Vector3.zero, typeof(MapGenerator2)).GetComponent<MapGenerator2>();
            // Disabled so that only its private selectedMap, set through Program.Set, takes part;
            // with needsPNJWithCache false the random pick decides the vehicle.
            map.enabled = false;
            Program.Set(map, "selectedMap", new MapType { needsPNJWithCache = false });
            var block = Root("Block", Vector3.zero);
            first = Generator(block, new Vector3(-1f, 0f));
            second = Generator(block, new Vector3(20f, 0f));
        });
        Host.Step();
        string[] names = { "Van(Clone)", "Truck(Clone)" };
        Assert.Equal(names[Draw()], first.generatedPNJ.name);

        // The first check always matches because nothing has changed yet. Each pass then restarts
        // SaveParams with the current customSeed before incrementing it. If seed 0 already flips
        // the draw, the loop ends with customSeed at 1 while the saved state came from seed 0.
        int before = Draw();
        SaveParams.Instance.useCustomSeed = true;
        for (SaveParams.Instance.customSeed = 0; Draw() == before; SaveParams.Instance.customSeed++) SaveParams.RestartSaveParams();
        // The manager restart comes before the car reaches the second generator at x 20, so that
        // generator's pick follows the new state.
        PNJManager.Instance.RestartManager();
        MoveCar(20f);
        // 1 - before names the other vehicle: a first draw of 0, the van, expects the truck here.
        Assert.Equal(names[1 - before], second.generatedPNJ.name);
    }

    [Fact]
    public void A_second_entry_brings_no_second_truck_nor_a_second_move_and_a_backward_exit_stops_the_follower() {
        GeneratePNJ generator = null;
        PNJFollowPlayer follower = null;
        PNJMoveTrigger mover = null;
        Start(() => {
            var block = Root("Block", Vector3.zero);
            generator = Generator(block, new Vector3(-1f, 0f));
            Followers(block, generator, out follower, out _);
            // The box keeps its default 1 by 1 size, so of the positions used only x -10 lands
            // inside it.
            mover = Child(block, "Move", new Vector3(-10f, 0f), typeof(BoxCollider2D), typeof(PNJMoveTrigger)).GetComponent<PNJMoveTrigger>();
        });
        Host.Step();
        var truck = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        Assert.False(truck.transform.Find("Body/Cache").GetComponent<SpriteRenderer>().enabled);
        // Driving from x -5 to x 0 crosses the generator at x -1, and the scene must still hold a
        // single vehicle with isPNJ set.
        MoveCar(-5f);
        MoveCar(0f);
        Assert.Single(Object.FindObjectsOfType<WheelJointCarMovement>(), c => c.isPNJ);

        MoveCar(20f);
        // Leaving at x 10, below the follow box's left edge at 15, is a backward exit: driving
        // stops and exitedForward stays false.
        MoveCar(10f);
        Assert.False(truck.autoMove);
        Assert.False(follower.exitedForward);

        MoveCar(-10f);
        Assert.Equal(3f, truck.moveDir);
        // With drive switched off by hand, leaving the move trigger and entering it again must not
        // restart it, so moveDir stays 0.
        truck.SetAutomaticDrive(false, 0f);
        MoveCar(0f);
        MoveCar(-10f);
        Assert.Equal(0f, truck.moveDir);
    }
}
