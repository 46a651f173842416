/*
 * Builds the paint shop minigame scene by hand and checks three things. Picking a pot changes the
 * car's disguise sprite and colours, the done button ends the minigame and logs the choice, and
 * the disguise is still there once the road loads again. Enter wires the controller, brush, two
 * pots and done button under a root that is switched on only after everything is set. Its second
 * callback registers the scene and cars and sets the saved car and disguise. Pots carry disguise
 * IDs 1 and 2, so the saved starting disguise 1 matches the first pot.
 */
using UnityEngine;
using Xunit;
using static MinigameScenes;

public class PaintshopTests {
    const string Scene = "Paintshop";

    // the paint shop scene: the car's place, the brush, two paint pots and the done button
    internal class Paintshop {
        public PaintshopController controller;
        public CarPainter[] pots = new CarPainter[2];
        public EndMinigameButton done;
        public Transform specialToolPos;
    }

    // extra adds to the scene's root what another test needs there
    internal static Paintshop Enter(int carID, System.Action<GameObject> extra = null) {
        var s = new Paintshop();
        MinigameScenes.Enter(Scene, scene => {
            var common = CameraAndBackButton();
            var root = Root(Scene);
            var c = s.controller = root.AddComponent<PaintshopController>();
            c.bucketSounds = new[] { "SFX/Paintshop/Bucket" };
            c.carPosition = Program.Child(root, "CarPosition").transform;
            c.carPosition.position = new Vector3(-1f, -1f, 0f);
            c.brush = Program.Child(root, "Brush").transform;
            s.specialToolPos = c.specialToolPos = Program.Child(root, "SpecialToolPos").transform;
            c.specialToolPos.position = new Vector3(-3f, 2f, 0f);
            // Pot i sits at x 3, y 2 - 2i, wears disguise i + 1 and is named pot(i + 1): pot 1 is
            // disguise 2, named pot2, which is what the logged selection in the first test shows.
            for (int i = 0; i < 2; i++) {
                var pot = s.pots[i] = Sprite(root, "Pot" + i, new Vector3(3f, 2f - 2f * i, 0f), typeof(BoxCollider2D)).AddComponent<CarPainter>();
                pot.disguiseID = i + 1;
                pot.firebaseName = "pot" + (i + 1);
                pot.selectedSound = "SFX/Paintshop/Paint" + i;
                pot.brushPosition = Program.Child(pot.gameObject, "BrushPosition").transform;
            }
            s.done = Sprite(root, "Done", new Vector3(5f, -3f, 0f), typeof(BoxCollider2D), typeof(ScaleObjectInScreenSpace)).AddComponent<EndMinigameButton>();
            s.done.GetComponent<ScaleObjectInScreenSpace>().yProportion = s.done.GetComponent<ScaleObjectInScreenSpace>().smallRatioYProportion = 10f;

            extra?.Invoke(root);
            // Activation comes last so the components' Awake and OnEnable see fully wired fields.
            common.SetActive(true);
            root.SetActive(true);
        }, () => {
            Host.RegisterScenes(Scene);
            RegisterCars();
            // Disguise 1 is the first pot's ID, and the controller reports it as its starting
            // disguise.
            SaveParams.Instance.carID = carID;
            SaveParams.Instance.disguiseID = 1;
        });
        // the controller reads the screen edges that the last calculation left: here, its own camera's
        EvraLio.Functions.CCScreenInfo.Calculate();
        return s;
    }

    static Vector3 At(Component c) { return c.transform.position; }

    /// <summary>
    /// Reads _Color1 from the property block set on the car's Stripes renderer, since the disguise
    /// colour is checked there.
    /// </summary>
    static Color Stripe(Component car) {
        var block = new MaterialPropertyBlock();
        car.transform.Find("Stripes").GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetColor("_Color1");
    }

    [Fact]
    public void A_paint_pot_disguises_the_car_and_the_disguise_outlives_the_road_load() {
        var s = Enter(2);
        // the road's car went with the road
        var car = Assert.Single(Object.FindObjectsOfType<WheelJointCarMovement>());
        Assert.Contains(Scenes.Log, l => l.Contains("minigame_paintshop_started"));
        Assert.Same(s.controller.carPosition, car.transform.parent);
        // Inside the minigame the car must take no taps, no lifting and no driving input.
        Assert.False(car.IsInteractable || car.allowLifting || car.GetComponentInChildren<MoveCarInput>().allowCarMovement);
        Assert.Equal(1, s.controller.disguiseID);
        // The brush starts on the pot of the disguise already worn, ID 1, which is pot 0.
        Assert.Same(s.pots[0].brushPosition, s.controller.brush.parent);
        Assert.Equal(At(s.specialToolPos), car.toolTransform.position);

        Tap(At(s.pots[1]));
        var body = car.transform.Find("Body").GetComponent<CarDisguise>();
        Assert.Equal(2, s.controller.disguiseID);
        Assert.Same(s.pots[1], s.controller.selectedPainter);
        Assert.Same(s.pots[1].brushPosition, s.controller.brush.parent);
        Assert.Same(body.disguises[2], body.GetComponent<SpriteRenderer>().sprite);
        // The expected colours carry the disguise number in one channel: red 2 on the stripes
        // here, green 2 on the cabin, and red 1 for disguise 1 in the second test.
        Assert.Equal(new Color32(2, 0, 0, 255), (Color32)Stripe(car));
        var block = new MaterialPropertyBlock();
        car.transform.Find("Cabin").GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(new Color32(0, 2, 0, 255), (Color32)block.GetColor("_Color5"));

        // Done locks both pots at once. The second comma-separated field of the end log carries
        // the result, and 1.2 s is enough for the logs, the saved disguise and the car's drive-off
        // to be in place.
        Tap(At(s.done));
        Assert.False(s.pots[0].IsInteractable || s.pots[1].IsInteractable);
        Host.Run(1.2f);
        Assert.Equal("paintshop=pot2", Logged("selected_object"));
        Assert.Equal("ended=Finished", Logged("minigame_paintshop").Split(',')[1]);
        Assert.Equal(2, SaveParams.Instance.disguiseID);
        Assert.True(car.autoMove);
        Assert.Equal(0.75f, car.moveDir);

        // driven past the screen edge on its motors, it leaves for the road, whose car wears the disguise
        BackOnTheRoad();
        // The road's car is a different object, so the matching sprite and stripes show that the
        // disguise was carried over through the save.
        var later = SaveParams.Instance.selectedCar;
        Assert.Same(later.transform.Find("Body").GetComponent<CarDisguise>().disguises[2], later.transform.Find("Body").GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(new Color32(2, 0, 0, 255), (Color32)Stripe(later.transform));
    }

    [Fact]
    public void Car_3_swings_its_arm_out_and_the_pot_of_the_disguise_worn_changes_nothing() {
        var s = Enter(3);
        var car = Object.FindObjectOfType<WheelJointCarMovement>();
        // Car 3's extra tool arm sits out at local x 9.2, compared to three decimals, while its
        // main tool stays at its parent's origin.
        Assert.Equal(9.2f, car.additionalToolTransform.localPosition.x, 3);
        Assert.Equal(Vector3.zero, car.toolTransform.localPosition);
        var body = car.transform.Find("Body").GetComponent<CarDisguise>();
        Assert.Same(body.disguises[1], body.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(new Color32(1, 0, 0, 255), (Color32)Stripe(car));

        // Pot 0 holds disguise 1, the one already worn, so the tap selects nothing, starts no
        // scale tween and leaves the sprite as it was.
        Tap(At(s.pots[0]));
        Assert.Null(s.controller.selectedPainter);
        Assert.False(EvraLio.Functions.CCTween.HasTweenOfType(s.pots[0].gameObject, TweenAction.SCALE));
        Assert.Same(body.disguises[1], body.GetComponent<SpriteRenderer>().sprite);
    }
}
