/*
 * Checks the title screen's menu map, self-driving car and camera, and its reload far along the
 * road. Build recreates the title objects on every title scene load and counts the loads in built,
 * so tests can wait for a first load or a reload. Boot resets that count, starts the host,
 * registers Build for the title scene and runs until the generator has spawned blocks. One test
 * checks the block layout, the car's automatic driving, removal of its input, the camera size and
 * block recycling. The other drives the car past x 25000 and expects a reload followed by a
 * working garage load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleScreenTests {
    // the title screen as the scene holds it: the map generator with its block prefab, the car with its input, the camera
    static int built;
    static MenuMapGenerator generator;
    static WheelJointCarMovement car;
    static Camera camera;

    /// <summary>
    /// Runs on each title scene load; the block prefab's ground collider is 100 wide, which matches
    /// the 100 step between the block x positions checked below.
    /// </summary>
    static void Build(Scene scene) {
        built++;
        var block = Host.Asset(() => {
            var go = new GameObject("Block");
            Program.Child(go, "Ground", typeof(ZippyTerrain2D)).AddComponent<BoxCollider2D>().size = new Vector2(100f, 10f);
            return go;
        });
        var root = new GameObject("Title");
        root.SetActive(false);
        generator = Program.Child(root, "Map").AddComponent<MenuMapGenerator>();
        generator.blockToSpawn = block;
        // With destroyInputMovement set, the car's MoveCarInput child is expected to be gone after
        // boot.
        generator.destroyInputMovement = true;
        generator.updateTime = 0.5f;
        car = Program.Child(root, "Carl", typeof(Rigidbody2D)).AddComponent<WheelJointCarMovement>();
        Program.Child(car.gameObject, "Input").AddComponent<MoveCarInput>();
        camera = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
        var follow = camera.gameObject.AddComponent<FollowCamera>();
        follow.target = car.transform;
        follow.carScript = car;
        root.SetActive(true);
    }

    static void Boot() {
        built = 0;
        Scenes.Start();
        Host.OnSceneLoad(CCScenesManager.SceneName_TitleScreen, Build);
        // Waits for the first build and for at least one spawned block, then steps once more so
        // the layout check sees all four blocks.
        Scenes.RunUntil(() => built == 1 && generator.transform.childCount > 0);
        Host.Step();
    }

    [Fact]
    public void The_title_screen_lays_blocks_drives_the_car_and_recycles_the_blocks_left_behind() {
        Boot();
        Assert.Equal(4, generator.transform.childCount);
        for (int i = 0; i < 4; i++) {
            var block = generator.transform.GetChild(i);
            Assert.Equal(100f * i, block.position.x);
            // Each block's terrain has created its ground exactly once.
            Assert.Equal(1, block.GetComponentInChildren<ZippyTerrain2D>().groundCreations);
        }
        // After boot the car drives itself with moveDir 0.6, and the camera's orthographic size is
        // 12 to two decimal places.
        Assert.True(car.autoMove);
        Assert.Equal(0.6f, car.moveDir);
        Assert.Null(car.GetComponentInChildren<MoveCarInput>());
        Assert.Equal(12f, camera.orthographicSize, 2);

        // With the car at x 350 and more than the 0.5 s updateTime passed, the first block moves
        // from 0 to 400, just after the last block at 300, while the second stays at 100.
        car.transform.position = new Vector3(350f, 0f, 0f);
        Host.Run(0.6f);
        Assert.Equal(400f, generator.transform.GetChild(0).position.x);
        Assert.Equal(100f, generator.transform.GetChild(1).position.x);
    }

    [Fact]
    public void Past_x_25000_the_title_screen_reloads_through_the_scenes_manager_and_the_garage_still_opens() {
        Boot();
        // Past x 25000 the title scene is built a second time with two scenes loaded and the title
        // active; the garage load is started only once the manager has stopped fading.
        car.transform.position = new Vector3(25001f, 0f, 0f);
        Scenes.RunUntil(() => built == 2 && generator.transform.childCount > 0);
        Assert.True(CCScenesManager.Instance != null);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal(CCScenesManager.SceneName_TitleScreen, SceneManager.GetActiveScene().name);

        Scenes.RunUntil(() => !CCScenesManager.Instance.isFading);
        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Garage);
    }
}
