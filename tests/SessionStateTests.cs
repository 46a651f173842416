/*
 * Tests the SaveParams lifecycle: what it sets on waking, building the car prefab,
 * RestartSaveParams, objects kept across a scene load, the range of the drawn seed, and finding
 * the player car and its colliders. Seeded resets the global Random to a seed and returns the
 * resulting state, so it can be compared with the randomSeed SaveParams stores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionStateTests {
    /// <summary>
    /// Calling this replaces the global Random state for the rest of the test.
    /// </summary>
    static Random.State Seeded(int seed) {
        Random.InitState(seed);
        return Random.state;
    }

    [Fact]
    public void SaveParams_wakes_with_its_seed_restarts_builds_the_car_and_kept_objects_outlive_a_load() {
        // The frame rate is set to -1 first, so reading 60 afterwards shows that SaveParams set
        // it.
        Application.targetFrameRate = -1;
        SaveParams save = null;
        GameObject kept = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var go = new GameObject("SaveParams");
            // The object stays inactive until the seed and car names are set, so SaveParams wakes
            // with them.
            go.SetActive(false);
            save = go.AddComponent<SaveParams>();
            save.carNames = new[] { "Crane", "Digger" };
            save.useCustomSeed = true;
            save.customSeed = 7;
            go.AddComponent<Dontdestroyonload>();
            kept = new GameObject("Kept", typeof(DontDestroyOnLoad));
            go.SetActive(true);
        });
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(Seeded(7), save.randomSeed);
        // Of the four game mode flags, only the first is on after waking.
        Assert.Equal(new[] { true, false, false, false }, new[] { save.data.gameMode_grue, save.data.gameMode_foreuse, save.data.gameMode_bulldozer, save.data.gameMode_pelleteuse });

        Host.RegisterAsset("Prefabs/Drivables/Digger", Host.Asset(() => new GameObject("Digger")));
        save.carID = 1;
        // The prefab path ends with carNames[carID], so carID 1 loads "Digger".
        Assert.Equal("Digger(Clone)", SaveParams.InstantiateCar().name);

        save.mapID = 2;
        save.disguiseID = 3;
        save.carPos = save.cameraPos = Vector3.one;
        save.firstEnteredMinigame = true;
        // Drawing a number moves Random away from seed 7, so the restart must put it back.
        Random.Range(0, 10);
        SaveParams.RestartSaveParams();
        // After a restart, the ids are back to -1, the disguise to 0, both positions to zero and
        // the flag to false, and the seed state is 7 again.
        Assert.Equal(new object[] { -1, -1, 0, Vector3.zero, Vector3.zero, false, Seeded(7) },
            new object[] { save.carID, save.mapID, save.disguiseID, save.carPos, save.cameraPos, save.firstEnteredMinigame, save.randomSeed });

        SceneManager.LoadScene(CCScenesManager.SceneName_Pizza);
        // A single load replaces the road scene, yet both kept objects survive.
        Host.Step(2);
        Assert.Equal("Pizza", SceneManager.GetActiveScene().name);
        Assert.True(save != null && kept != null);
        Assert.Contains(save.gameObject, DontDestroyExtension.GetSavedObjects());
        Object.Destroy(save.gameObject);
        // One frame after it is destroyed, SaveParams is gone from the saved objects list.
        Host.Step();
        Assert.DoesNotContain(save.gameObject, DontDestroyExtension.GetSavedObjects());
    }

    [Fact]
    public void Without_a_custom_seed_the_seed_is_drawn_below_255() {
        Scenes.Start();
        var seed = SaveParams.Instance.randomSeed;
        // Enumerable.Range(0, 255) covers 0 to 254, so the stored state must match a seed in that
        // range.
        Assert.Contains(System.Linq.Enumerable.Range(0, 255), k => Seeded(k).Equals(seed));
    }

    [Fact]
    public void The_player_car_is_found_after_SaveParams_is_deleted_and_only_its_body_or_truck_layers_count() {
        WheelJointCarMovement car = null;
        Collider2D body = null, truck = null, wheel = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var carRoot = new GameObject("Car");
            carRoot.SetActive(false);
            car = carRoot.AddComponent<WheelJointCarMovement>();
            body = Program.Child(carRoot, "Body").AddComponent<BoxCollider2D>();
            body.gameObject.layer = LayerMask.NameToLayer("CarBody");
            wheel = Program.Child(carRoot, "Wheel").AddComponent<CircleCollider2D>();
            truck = new GameObject("Truck").AddComponent<BoxCollider2D>();
            truck.gameObject.layer = LayerMask.NameToLayer("PNJ");
            new GameObject("SaveParams").AddComponent<SaveParams>().selectedCar = car;
        });
        Assert.Same(car, SaveParams.GetCar());
        // Only the body counts as the player: it is under the car and on the CarBody layer. The
        // truck on PNJ and the wheel on the default layer do not count.
        Assert.Equal(new[] { true, false, false }, new[] { SaveParams.PlayerIsCollider(body), SaveParams.PlayerIsCollider(truck), SaveParams.PlayerIsCollider(wheel) });

        new GameObject("Delete").AddComponent<DeleteSaveParams>();
        Host.Step();
        // DeleteSaveParams removes SaveParams within a frame, and after that GetCar finds nothing.
        Assert.True(SaveParams.Instance == null);
        Assert.Null(SaveParams.GetCar());

        var backup = new GameObject("Backup");
        backup.SetActive(false);
        // The backup SaveParams never wakes, but once it is on the DontDestroyOnLoad list GetCar
        // finds its selected car.
        backup.AddComponent<SaveParams>().selectedCar = car;
        backup.DontDestroyOnLoad();
        Assert.Same(car, SaveParams.GetCar());
        Assert.True(SaveParams.PlayerIsCollider(body));
        backup.RemoveFromDontDestroyList();
    }
}
