/*
 * Tests the carwash minigame on a scene built entirely in code. Enter hands MinigameScenes.Enter
 * two actions: one lays out the controller, three dirt colliders, the roller with its bubble
 * prefab, and the shower with its rope and rain. The other registers the cars and sets the chosen
 * car ID. Each test then moves a simulated finger with Touch and advances time with Host.Step,
 * Host.Run and Scenes.RunUntil. It checks the controller's LavomaticState as it goes from the
 * dirty car through the roller and the shower to cleaned, along with the logs, the sounds and the
 * return to the road.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static MinigameScenes;

public class CarwashTests {
    // the Lavomatic scene: the car's place, a dirt collider for each car (its dirt, its roller limit,
    // its stars), the roller, the shower hanging on its rope with the rain maker, and the back button
    class Carwash {
        public LavamaticSceneController controller;
        public Collider2D[] dirt = new Collider2D[3];
        public Rollcleaner roller;
        public ShowerController shower;
        public RainMaker rain;
    }

    /// <summary>
    /// bubbleStep fills both of the roller's bubble-spawn step ranges with one value; with the
    /// default of 1 the first test expects eight hidden bubbles on car 1, and the last test uses
    /// 2.5 to get only a few.
    /// </summary>
    static Carwash Enter(int carID, float bubbleStep = 1f) {
        var w = new Carwash();
        MinigameScenes.Enter(CCScenesManager.SceneName_Carwash, scene => {
            var common = CameraAndBackButton();
            var root = Root("Lavomatic");
            var c = w.controller = root.AddComponent<LavamaticSceneController>();
            Program.Set(c, "rollCleanerTakeoutSpeed", 40f);
            Program.Set(c, "showerStartPlacingSpeed", 20f);
            Program.Set(c, "showerLeavingPlacingSpeed", 20f);
            c.rollerActiveSound = "Roller";
            c.rollerOnCarSound = "RollerOnCar";
            c.bubblesOnScreenSound = "Bubbles";
            c.carPosition = Program.Child(root, "CarPosition").transform;
            // World (-1, -1, 0); the first test expects the washed car to be parented here.
            c.carPosition.position = new Vector3(-1f, -1f, 0f);
            Program.Set(c, "specialToolPos", Program.Child(root, "SpecialToolPos").transform);
            // The last test checks that the car's toolTransform copies this local position of (1,
            // 2, 0).
            root.transform.Find("SpecialToolPos").localPosition = new Vector3(1f, 2f, 0f);
            c.carColliders = new Collider2D[3];
            for (int i = 0; i < 3; i++) {
                var dirt = Program.Child(root, "CarDirt" + i);
                // Put on the CarDirt layer, so the roller's carLayer mask, built from that layer
                // name further down, can find these colliders.
                dirt.layer = LayerMask.NameToLayer("CarDirt");
                var box = dirt.AddComponent<BoxCollider2D>();
                box.size = new Vector2(4f, 2f);
                var spots = Program.Child(dirt, "Dirt");
                // Each 4 by 2 dirt box carries two spots at local x -1 and +1, plus an End mark at
                // x -3, beyond the box's left edge.
                Sprite(spots, "Spot0", new Vector3(-1f, 0f, 0f));
                Sprite(spots, "Spot1", new Vector3(1f, 0f, 0f));
                Program.Child(dirt, "End").transform.localPosition = new Vector3(-3f, 0f, 0f);
                Program.Child(dirt, "Stars");
                // All three are built, but after entry only the chosen car's collider is left,
                // parented to the car, so car 1 keeps index 1 and indices 0 and 2 read as
                // destroyed.
                c.carColliders[i] = w.dirt[i] = box;
            }

            var roller = Program.Child(root, "Roller", typeof(PlaceObjectInScreenSpace));
            var place = roller.GetComponent<PlaceObjectInScreenSpace>();
            place.xPosition = place.xPositionSmallRatio = 85f;
            Program.Child(roller, "Roll", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
            Program.Child(roller, "Spine", typeof(SkeletonAnimation));
            Program.Child(roller, "Bubbles", typeof(ParticleSystem), typeof(ShowerBubbleParticles));
            var r = w.roller = roller.AddComponent<Rollcleaner>();
            r.startingArrow = Program.Child(roller, "Arrow").transform;
            r.stepXToSpawnBubblesRange = r.stepYToSpawnBubblesRange = Vector2.one * bubbleStep;
            Program.Set(r, "carLayer", (LayerMask)LayerMask.GetMask("CarDirt"));
            Program.Set(r, "bubblesPooler", Program.Child(root, "BubblesPooler").transform);
            Program.Set(r, "bubbleSpawnPrefab", Host.Asset(() => {
                var bubble = new GameObject("Bubble", typeof(SpriteRenderer), typeof(CircleCollider2D));
                var b = bubble.AddComponent<ShowerBubbleSpawned>();
                // Water is the layer the rain drop prefab is given below, so it is the drops that
                // this mask lets the bubble react to.
                b.showerColliderMask = LayerMask.GetMask("Water");
                // Each bubble picks a cleaning time between 0.2 and 0.4 seconds.
                b.randomMinMaxTimeToClean = new Vector2(0.2f, 0.4f);
                return bubble;
            }));
            c.rollCleaner = r;
            c.rollCleanerLimit = r.startingArrow;

            var showerGo = Program.Child(root, "Shower");
            showerGo.transform.position = new Vector3(0f, 4f, 0f);
            var s = w.shower = showerGo.AddComponent<ShowerController>();
            s.showerMoveSpeed = 20f;
            var rope = Program.Child(showerGo, "Rope", typeof(Rigidbody), typeof(Rope));
            for (int i = 0; i < 2; i++) Program.Child(rope, "Chain" + i, typeof(Rigidbody), typeof(HingeJoint));
            // Chain1, the second of the two chain children, is the end of the rope.
            s.lastChain = rope.transform.GetChild(1);
            s.startPoint = Program.Child(showerGo, "Start", typeof(Rigidbody2D)).transform;
            s.startPoint.GetComponent<Rigidbody2D>().isKinematic = true;
            s.showerMover = Program.Child(showerGo, "Mover", typeof(Rigidbody2D)).transform;
            s.showerMover.GetComponent<Rigidbody2D>().isKinematic = true;
            // With the shower at (0, 4), the mover, and the head sprite placed on it, start at
            // world (0, 2).
            s.showerMover.localPosition = new Vector3(0f, -2f, 0f);
            s.headSprite = Sprite(s.showerMover.gameObject, "Head", Vector3.zero).GetComponent<SpriteRenderer>();
            s.minXBasePos = Program.Child(showerGo, "MinX").transform;
            // MinX and MaxX sit at world x -3 and +3, since the shower's x is 0.
            s.minXBasePos.localPosition = new Vector3(-3f, 0f, 0f);
            s.maxXBasePos = Program.Child(showerGo, "MaxX").transform;
            s.maxXBasePos.localPosition = new Vector3(3f, 0f, 0f);
            w.rain = s.rainMaker = Program.Child(s.showerMover.gameObject, "Rain").AddComponent<RainMaker>();
            w.rain.maxNumberOfDrops = 30;
            w.rain.timeToInstantiate = 0.03f;
            w.rain.randomPosForce = 0.3f;
            w.rain.rainPrefab = Host.Asset(() => {
                var drop = new GameObject("Drop", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(SpawnedDrop));
                drop.layer = LayerMask.NameToLayer("Water");
                drop.GetComponent<SpriteRenderer>().sprite = Square();
                drop.transform.localScale = Vector3.one * 0.3f;
                return drop;
            });

            // Both are switched on only at the end, after every field above has been filled.
            common.SetActive(true);
            root.SetActive(true);
        }, () => {
            RegisterCars();
            SaveParams.Instance.carID = carID;
        });
        return w;
    }

    /// <summary>
    /// World position of a component's object, used as the finger's first touch point.
    /// </summary>
    static Vector3 At(Component c) { return c.transform.position; }

    [Fact]
    public void The_car_is_rolled_showered_and_drives_off_to_the_road() {
        var w = Enter(1);
        var car = w.controller.carToWash.GetComponent<WheelJointCarMovement>();
        Assert.Equal(1, car.carID);
        Assert.False(car.IsInteractable || car.allowLifting || car.GetComponentInChildren<MoveCarInput>().allowCarMovement);
        Assert.Same(w.controller.carPosition, car.transform.parent);
        Assert.Same(car.transform, w.dirt[1].transform.parent);
        Assert.True(w.dirt[0] == null && w.dirt[2] == null);
        Assert.Equal(8, w.roller.invisibleBubbles.Count);
        Assert.Contains(Scenes.Log, l => l.Contains("minigame_carwash_started"));

        // the roller dragged over the car to its limit: the dirt goes, the bubbles show
        Vector3 finger = At(w.roller);
        // The finger goes down on the roller and two steps pass before it moves.
        Touch(finger);
        Host.Step(2);
        // Moves 0.25 to the left for every two steps and stops once x is at or below -4.
        while (finger.x > -4f) {
            finger.x -= 0.25f;
            Touch(finger);
            Host.Step(2);
        }
        Host.Step(2);
        // Once the roller reaches its limit it is put back, every dirt sprite is hidden and all
        // eight hidden bubbles now show.
        Assert.Equal(LavamaticSceneController.LavomaticState.replacingTools, w.controller.lavomatic);
        Assert.False(w.roller.isUsingTool);
        Assert.All(w.roller.dirtChildrenSprites, d => Assert.False(d.gameObject.activeSelf));
        Assert.Equal(8, w.roller.visibleBubbles.Count);
        Host.Release(0);
        Host.Run(1f);
        Assert.Equal(LavamaticSceneController.LavomaticState.showering, w.controller.lavomatic);
        Assert.True(w.shower.canUseTool);

        // the shower, led over the car, rains on the bubbles until none is left
        finger = new Vector3(-4.2f, -1f, 0f);
        Touch(finger);
        Host.Run(0.5f);
        Assert.True(w.shower.isUsingTool);
        Assert.True(w.rain.rainDrops.Count(d => d.activeSelf) > 5);
        // Moves right 0.05 for every two steps; the 1.5 bound stops the loop after at most 114
        // moves (from -4.2) even if bubbles remain.
        while (w.roller.visibleBubbles.Count > 0 && finger.x < 1.5f) {
            finger.x += 0.05f;
            Touch(finger);
            Host.Step(2);
        }
        Assert.Empty(w.roller.visibleBubbles);
        Host.Release(0);
        Host.Step();
        // The wash is done: the car's Stars child is on and the back button can no longer be
        // clicked.
        Assert.Equal(LavamaticSceneController.LavomaticState.cleaned, w.controller.lavomatic);
        Assert.True(w.dirt[1].transform.Find("Stars").gameObject.activeSelf);
        Assert.False(Object.FindObjectOfType<LoadSceneOnClickCanvas>().GetComponent<UnityEngine.UI.Button>().interactable);

        // the shower leaves and the car drives off on its motors; past the screen edge it brakes
        Host.Run(0.5f);
        // Half a second later the car drives itself at moveDir 0.8; RunUntil then gives it up to 3
        // seconds to stop past the screen's right edge with a 0.5 brake time.
        Assert.True(car.autoMove);
        Assert.Equal(0.8f, car.moveDir);
        Scenes.RunUntil(() => car.moveDir == 0f, 3f);
        Assert.True(car.transform.position.x > EvraLio.Functions.CCScreenInfo.maxX);
        Assert.Equal(0.5f, car.brakeTime);
        BackOnTheRoad();
        // The second comma-separated field of the minigame_carwash log line carries the end
        // reason.
        Assert.Equal("ended=Finished", Logged("minigame_carwash").Split(',')[1]);
        Assert.Equal("screen_name=road,screen_class=Game", Logged("screen_view"));
    }

    [Fact]
    public void A_quick_swipe_shows_every_bubble_the_roller_passed() {
        // A bubble step of 0.5 spawns bubbles closer together than the default of 1.
        var w = Enter(1, 0.5f);
        Vector3 finger = At(w.roller);
        Touch(finger);
        Host.Step(2);
        // One jump of 5.5 to the left, with no steps in between, checks that bubbles are still
        // uncovered along the whole path the roll swept, not only where it ends.
        Touch(finger + new Vector3(-5.5f, 0f, 0f));
        Host.Step(3);
        float roll = w.roller.rollCollider.transform.position.x;
        Assert.NotEmpty(w.roller.visibleBubbles);
        // No bubble right of the roll collider may stay hidden after the jump.
        Assert.DoesNotContain(w.roller.invisibleBubbles, b => b.transform.position.x > roll);
    }

    [Fact]
    public void Leaving_by_the_back_button_releases_the_roller_loops() {
        Enter(1);
        // Matches the roller's two looping sounds by clip name; both must be playing as soon as
        // the scene is entered.
        System.Func<AudioSource, bool> rollerLoop = s => s.clip != null && (s.clip.name == "RollerOnCar" || s.clip.name == "Bubbles");
        Assert.Equal(2, SoundManager.Instance.GetComponents<AudioSource>().Count(rollerLoop));
        // Clicks the back button directly with no event data, before the wash has started.
        Object.FindObjectOfType<LoadSceneOnClickCanvas>().GetComponent<UnityEngine.UI.Button>().OnPointerClick(null);
        BackOnTheRoad();
        Assert.DoesNotContain(SoundManager.Instance.GetComponents<AudioSource>(), s => rollerLoop(s));
    }

    [Fact]
    public void Let_go_on_the_left_third_the_roller_runs_to_its_limit_and_a_few_bubbles_clean_themselves() {
        // Car 2 with a bubble step of 2.5, which leaves between one and five bubbles to show.
        var w = Enter(2, 2.5f);
        var car = w.controller.carToWash.GetComponent<WheelJointCarMovement>();
        Assert.Equal(w.controller.transform.Find("SpecialToolPos").localPosition, car.toolTransform.localPosition);

        Vector3 finger = At(w.roller);
        Touch(finger);
        Host.Step(2);
        // The drag stops at x -2.5, short of the limit used in the first test.
        while (finger.x > -2.5f) {
            finger.x -= 0.25f;
            Touch(finger);
            Host.Step(2);
        }
        Host.Release(0);
        Host.Step();
        // Right after release the state is still dirtyCar; within half a second the roller has
        // gone on by itself, and within 2 more seconds the shower is ready.
        Assert.Equal(LavamaticSceneController.LavomaticState.dirtyCar, w.controller.lavomatic);
        Host.Run(0.5f);
        Assert.NotEqual(LavamaticSceneController.LavomaticState.dirtyCar, w.controller.lavomatic);
        Scenes.RunUntil(() => w.controller.lavomatic == LavamaticSceneController.LavomaticState.showering, 2f);

        // with no more than five bubbles showing, lifting the shower anywhere cleans them
        int left = w.roller.visibleBubbles.Count;
        Assert.InRange(left, 1, 5);
        // The touch at (5, 3) lies right of the shower's MaxX mark at +3, so the shower is picked
        // up away from the bubbles.
        Touch(new Vector3(5f, 3f, 0f));
        Host.Step(3);
        Assert.True(w.shower.isUsingTool);
        Host.Release(0);
        Host.Step();
        // Lifting and releasing the shower rains no bubble away; each one left is only flagged
        // autoClean and then clears itself, and the wash reaches cleaned within 2 seconds.
        Assert.Equal(left, w.roller.visibleBubbles.Count);
        Assert.All(w.roller.visibleBubbles, b => Assert.True(b.GetComponent<ShowerBubbleSpawned>().autoClean));
        Scenes.RunUntil(() => w.controller.lavomatic == LavamaticSceneController.LavomaticState.cleaned, 2f);
        Assert.Empty(w.roller.visibleBubbles);
    }
}
