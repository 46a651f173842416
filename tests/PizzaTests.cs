/*
 * Builds the Pizza minigame in code and plays it with taps and drags. The base grows and gets its
 * sauce, toppings are dragged from two spawners onto the pizza, the spicer is shaken along its
 * curve, and the eat button has the pizza eaten before the scene returns to the road. Enter
 * returns a Pizza holder whose fields are filled only inside the scene callback. The tests wait on
 * the controller's pizzaState with Scenes.RunUntil and then give extra host time before dragging.
 * Timings are set short in Enter so a whole game fits in a few seconds.
 */
using BezierCurves;
using UnityEngine;
using Xunit;
using static MinigameScenes;

public class PizzaTests {
    // the Pizza scene: the pizza on its board, two topping spawners, a spicer with its curve over the
    // pizza, the eat button, the bites and the drag-and-drop tutorial
    class Pizza {
        public PizzaController controller;
        public Transform spawned;
        /// <summary>
        /// Two spawners, filled by index below and passed to the controller as one array.
        /// </summary>
        public InteractableObjectSpawner[] spawners = new InteractableObjectSpawner[2];
        public Spicer spicer;
        public EndMinigameButton eat;
        public PizzaBitesMasker bites;
        public TutorialPlaceSpawnedObject tutorial;
        public GameObject back;
    }

    /// <summary>
    /// Builds the scene and returns the references the tests need. The objects only become active
    /// at the end, after every field has been set.
    /// </summary>
    static Pizza Enter() {
        var p = new Pizza();
        MinigameScenes.Enter(CCScenesManager.SceneName_Pizza, scene => {
            var common = CameraAndBackButton();
            // The search includes inactive children because the common objects are not yet active
            // at this point.
            p.back = common.GetComponentInChildren<LoadSceneOnClickCanvas>(true).gameObject;
            var root = Root("PizzaController");
            var c = p.controller = root.AddComponent<PizzaController>();
            // Both sauce waits are set to 0.2 s by one chained assignment.
            c.waitingTimeBeforeSauceAppareance = c.waitingTimeAfterSauceDone = 0.2f;
            c.sauceAppearenceSpeed = 2f;
            c.timeToWaitBeforeExitingScene = 0.5f;
            c.pizzaBiteSounds = new[] { "SFX/Pizza/Bite" };
            Sprite(root, "Background", Vector3.zero, typeof(FillScreenspace));
            c.plancheTransform = Sprite(root, "Planche", Vector3.zero, typeof(ScaleObjectInScreenSpace), typeof(PlaceObjectInScreenSpace)).transform;
            var pizza = Sprite(root, "PizzaSprite", Vector3.zero, typeof(ScaleObjectInScreenSpace), typeof(PlaceObjectInScreenSpace), typeof(CircleCollider2D));
            pizza.layer = LayerMask.NameToLayer("Tool");
            var scaler = pizza.GetComponent<ScaleObjectInScreenSpace>();
            scaler.scaleY = scaler.updateValuesInGame = true;
            // The pizza's vertical proportion is 38 for both screen ratios. After the base is
            // made, the first test expects the pizza's local scale x to be 3.8.
            scaler.yProportion = scaler.smallRatioYProportion = 38f;
            Sprite(pizza, "Sauce", Vector3.zero);
            var bites = Program.Child(pizza, "Bites");
            p.bites = bites.AddComponent<PizzaBitesMasker>();
            p.bites.timeBetweenBites = 0.1f;
            // Two bite marks. Once the pizza is eaten, the first test expects the second mark to
            // be active.
            p.bites.biteMarks = new[] { Program.Child(bites, "Bite1").transform, Program.Child(bites, "Bite2").transform };
            p.spawned = Program.Child(root, "Ingredients").transform;
            c.camEndPos = Program.Child(root, "CamEnd", typeof(PlacePizzaInScreenSpace)).transform;

            var selector = Program.Child(root, "Selector").AddComponent<PizzaIngredientsSelector>();
            c.ingredientsSelector = selector;
            c.ingredientsSpawnedParent = p.spawned;
            selector.mainToppingsParent = Program.Child(selector.gameObject, "Toppings").transform;
            // The topping prefab is half scale. A topping dropped on the pizza is expected to keep
            // that 0.5 scale.
            var topping = Host.Asset(() => {
                var go = new GameObject("Mushroom", typeof(SpriteRenderer), typeof(PizzaIngredientSpawned));
                go.GetComponent<SpriteRenderer>().sprite = Square();
                go.transform.localScale = Vector3.one * 0.5f;
                return go;
            });
            for (int i = 0; i < 2; i++) {
                var spawner = Sprite(selector.mainToppingsParent.gameObject, "Spawner" + i, Vector3.zero, typeof(BoxCollider2D), typeof(PlaceObjectInScreenSpace), typeof(InteractableObjectSpawner));
                var place = spawner.GetComponent<PlaceObjectInScreenSpace>();
                // The spawners sit at x = 20 and x = 80 (20 + 60 × 1), both at y = 15, for both
                // screen ratios.
                place.xPosition = place.xPositionSmallRatio = 20f + 60f * i;
                place.yPosition = place.yPositionSmallRatio = 15f;
                var s = p.spawners[i] = spawner.GetComponent<InteractableObjectSpawner>();
                s.spawnedObject = topping;
                s.spawnedObjectsParent = p.spawned;
                s.pizzaController = c;
            }
            // The spawner array is written by field name through Program.Set rather than assigned
            // directly.
            Program.Set(c, "ingredientSpawners", p.spawners);

            selector.spicesParent = Program.Child(selector.gameObject, "Spices").transform;
            // The spicer has a trigger circle collider, a kinematic body, a screen placement at
            // (10, 70) and a curve follower.
            var spicer = Sprite(selector.spicesParent.gameObject, "Oregano", Vector3.zero, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(PlaceObjectInScreenSpace), typeof(FollowBezierCurve));
            spicer.GetComponent<CircleCollider2D>().radius = 0.3f;
            spicer.GetComponent<CircleCollider2D>().isTrigger = true;
            spicer.GetComponent<Rigidbody2D>().isKinematic = true;
            var spicerPlace = spicer.GetComponent<PlaceObjectInScreenSpace>();
            spicerPlace.xPosition = spicerPlace.xPositionSmallRatio = 10f;
            spicerPlace.yPosition = spicerPlace.yPositionSmallRatio = 70f;
            var curve = Program.Child(root, "Curve").AddComponent<BezierCurve3D>();
            // A four-point curve that starts and ends at the origin, with its two middle points
            // above it.
            foreach (var at in new[] { Vector3.zero, new Vector3(-0.5f, 0.8f, 0f), new Vector3(0.8f, 0.8f, 0f), Vector3.zero }) {
                var point = Program.Child(curve.gameObject, "Point").AddComponent<BezierPoint3D>();
                point.transform.position = at;
                curve.KeyPoints.Add(point);
            }
            var follower = spicer.GetComponent<FollowBezierCurve>();
            follower.bezier = curve;
            follower.rotateAlongCurve = false;
            var sp = p.spicer = spicer.AddComponent<Spicer>();
            sp.shadow = Sprite(spicer, "Shadow", Vector3.zero).transform;
            sp.spawnPosition = Program.Child(spicer, "Spout").transform;
            sp.spawnPosition.localPosition = new Vector3(0f, 0.8f, 0f);
            sp.spawnsParent = Program.Child(root, "Spiced").transform;
            // With automatic spicing at 3 s, the tap test runs 3.2 s before it checks for spawned
            // leaves and the spicer's return.
            sp.autoSpicingTime = 3f;
            sp.spawnedObject = Host.Asset(() => {
                var go = new GameObject("Leaf", typeof(SpriteRenderer));
                // The spawned leaf is marked as a spice, unlike the mushroom topping.
                go.AddComponent<PizzaIngredientSpawned>().isSpice = true;
                return go;
            });
            selector.spicesPositioning = new[] { spicerPlace };

            var eat = Sprite(root, "EatButton", Vector3.zero, typeof(BoxCollider2D), typeof(ScaleObjectInScreenSpace), typeof(PlaceObjectInScreenSpace));
            eat.GetComponent<ScaleObjectInScreenSpace>().yProportion = eat.GetComponent<ScaleObjectInScreenSpace>().smallRatioYProportion = 10f;
            var eatPlace = eat.GetComponent<PlaceObjectInScreenSpace>();
            // The eat button is placed at x = 88, which the first test reads back through
            // GetXPosition.
            eatPlace.xPosition = eatPlace.xPositionSmallRatio = 88f;
            eatPlace.yPosition = eatPlace.yPositionSmallRatio = 15f;
            selector.eatButton = eatPlace;
            p.eat = eat.AddComponent<EndMinigameButton>();
            p.eat.endPingPongMovements = true;

            var tutorial = Program.Child(root, "Tutorial");
            p.tutorial = tutorial.AddComponent<TutorialPlaceSpawnedObject>();
            // The tutorial hand starts animated. Tapping the eat button is expected to switch it
            // off.
            p.tutorial.animate = true;
            p.tutorial.objectToMove = Sprite(tutorial, "Hand", new Vector3(-4f, -3f, 0f));
            p.tutorial.endPos = Program.Child(tutorial, "End").transform;

            // The common objects are switched on first and the pizza root second, both once every
            // reference has been set.
            common.SetActive(true);
            root.SetActive(true);
        });
        return p;
    }

    /// <summary>
    /// World position of a component, used as the point where taps and drags start.
    /// </summary>
    static Vector3 At(Component c) { return c.transform.position; }

    [Fact]
    public void The_pizza_is_made_eaten_and_the_road_loads() {
        var p = Enter();
        var pizza = p.controller.pizzaTransform;
        Assert.Contains(Scenes.Log, l => l.Contains("minigame_pizza_started"));
        Assert.Equal(PizzaController.PizzaState.DoingBase, p.controller.pizzaState);
        Host.Run(0.5f);
        float half = pizza.localScale.x;
        // The base must reach the ingredient state within 3 s and be larger than it was at 0.5 s.
        Scenes.RunUntil(() => p.controller.pizzaState == PizzaController.PizzaState.AddingIngredients, 3f);
        Assert.True(pizza.localScale.x > half);
        Assert.Equal(3.8f, pizza.localScale.x, 3);
        // The sauce is fully opaque by the time ingredients can be added.
        Assert.Equal(1f, p.controller.sauceTransform.GetComponent<SpriteRenderer>().material.color.a);
        Host.Run(1.2f);

        // Four drags that alternate between the spawners, dropping at x = -0.5, -0.2, 0.1 and 0.4
        // at y 0.5 on the pizza. The fourth topping is expected to be placed at sorting order 6.
        for (int i = 0; i < 4; i++) Drag(At(p.spawners[i % 2]), new Vector3(0.3f * i - 0.5f, 0.5f, 0f));
        Assert.Equal(4, p.spawned.childCount);
        Assert.True(p.spawned.GetChild(3).GetComponent<PizzaIngredientSpawned>().IsPlaced);
        Assert.Equal(6, p.spawned.GetChild(3).GetComponent<SpriteRenderer>().sortingOrder);
        Host.Run(2.5f);
        // After the spicer appears, it is expected to rest at its start position, and the eat
        // button at x 88.
        Assert.Equal(p.spicer.startPosition, At(p.spicer));
        Assert.Equal(88f, p.eat.GetComponent<PlaceObjectInScreenSpace>().GetXPosition(), 1);

        // a quick tap shakes the spicer along its curve over the pizza and back
        Tap(At(p.spicer));
        Host.Run(3.2f);
        Assert.True(p.spicer.spawnsParent.childCount > 0);
        Assert.Equal(p.spicer.startPosition, At(p.spicer));
        Assert.True(p.tutorial.animate);

        // Unity's Vector3 == allows a small tolerance, so the camera end point (10/3, 2.5) can be
        // compared even though 10/3 is not exact.
        Assert.True(new Vector3(10f / 3f, 2.5f, 0f) == p.controller.camEndPos.position);
        Tap(At(p.eat));
        Assert.False(p.tutorial.animate);
        Assert.Equal(PizzaController.PizzaState.EatingPizza, p.controller.pizzaState);
        Scenes.RunUntil(() => p.controller.pizzaState == PizzaController.PizzaState.PizzaEaten, 4f);
        Assert.True(p.bites.biteMarks[1].gameObject.activeSelf);
        // After eating, the camera is expected to have moved right and zoomed in (orthographic
        // size below 5) before the road scene loads.
        Assert.True(Camera.main.transform.position.x > 0f && Camera.main.orthographicSize < 5f);
        BackOnTheRoad();
        Assert.EndsWith("ended=Finished", Logged("minigame_pizza"));
    }

    [Fact]
    public void Off_the_pizza_a_topping_falls_away_and_on_its_spawner_it_lands_by_itself() {
        var p = Enter();
        Scenes.RunUntil(() => p.controller.pizzaState == PizzaController.PizzaState.AddingIngredients, 3f);
        Host.Run(1.2f);

        // This drop point is off the pizza, so the topping stays unplaced and its sorting layer
        // changes as it falls away.
        Drag(At(p.spawners[0]), new Vector3(-2.5f, -4.6f, 0f));
        var fallen = p.spawned.GetChild(0).GetComponent<PizzaIngredientSpawned>();
        Assert.False(fallen.IsPlaced);
        Assert.Equal("Carl", fallen.GetComponent<SpriteRenderer>().sortingLayerName);

        // A tap on the second spawner, with no drag, creates a topping that places itself on the
        // pizza.
        Tap(At(p.spawners[1]));
        var landed = p.spawned.GetChild(1).GetComponent<PizzaIngredientSpawned>();
        Assert.True(landed.IsPlaced);
        // A destroyed Unity object compares equal to null, so this waits until the fallen topping
        // has been destroyed.
        Scenes.RunUntil(() => fallen == null, 4f);
        Assert.True(p.controller.pizzaCollider.OverlapPoint(At(landed)));
    }

    [Fact]
    public void A_topping_dropped_on_the_pizza_settles_there_at_its_size() {
        var p = Enter();
        Scenes.RunUntil(() => p.controller.pizzaState == PizzaController.PizzaState.AddingIngredients, 3f);
        Host.Run(1.2f);
        // The topping is dropped at a point on the pizza. A second later it is expected to be
        // placed and still at its prefab scale of 0.5.
        Drag(At(p.spawners[0]), new Vector3(-0.5f, 0.5f, 0f));
        Host.Run(1f);
        var topping = p.spawned.GetChild(0);
        Assert.True(topping.GetComponent<PizzaIngredientSpawned>().IsPlaced);
        Assert.Equal(0.5f, topping.localScale.x, 3);
    }
}
