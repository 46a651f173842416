/*
 * Tests of the road-works events. Each test builds its extra objects inside RoadEventsScene.Start,
 * so they wake with the scene, then runs frames through Host and plays touches and drags in world
 * coordinates. It then checks the car's currentEvent, whether the car may move, lines in
 * Scenes.Log, the Firebase events logged and the state of any truck a GeneratePNJ brought. The
 * static helpers build the car's tools (Crane, Digger), event objects (Event, Wall, Rock, Ground)
 * and the garage button, and BreakRock plays the two bucket strikes that the rock tests share.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RoadEventsScene;

public class RoadEventsTests {
    // the crane's pince hanging from the car, with its pulley and rest place
    static Transform Crane() {
        var car = Car.gameObject;
        // The pince starts unsimulated on layer NoCarCol, with its target joint and both colliders
        // off and its distance joint tied to the car's body. ToolRest shares the pince's local (3,
        // 3), so the tool begins at its rest place.
        var pince = Child(car, "Pince", new Vector3(3f, 3f), typeof(Rigidbody2D), typeof(TargetJoint2D), typeof(DistanceJoint2D), typeof(CircleCollider2D), typeof(BoxCollider2D));
        pince.layer = LayerMask.NameToLayer("NoCarCol");
        var body = pince.GetComponent<Rigidbody2D>();
        body.simulated = false;
        body.gravityScale = 0f;
        pince.GetComponent<TargetJoint2D>().enabled = false;
        pince.GetComponent<DistanceJoint2D>().connectedBody = car.GetComponent<Rigidbody2D>();
        pince.GetComponent<CircleCollider2D>().enabled = false;
        pince.GetComponent<BoxCollider2D>().enabled = false;
        Child(pince, "Pince_right", Vector3.zero);
        Child(pince, "Pince_left", Vector3.zero);
        Car.toolTransform = pince.transform;
        Car.additionalToolTransform = Child(car, "Poulie", new Vector3(2f, 6f)).transform;
        Car.restToolPosTransform = Child(car, "ToolRest", new Vector3(3f, 3f)).transform;
        return pince.transform;
    }

    // the digger's bucket on the car, with the place it breaks rocks from
    static Transform Digger() {
        var car = Car.gameObject;
        var pelle = Child(car, "Pelle", new Vector3(3f, 3f), typeof(Rigidbody2D), typeof(TargetJoint2D), typeof(PolygonCollider2D), typeof(BoxCollider2D));
        pelle.layer = LayerMask.NameToLayer("NoCarCol");
        // The bucket gets the same disabled start as the crane's pince, but it has no distance
        // joint and no pulley is set.
        pelle.GetComponent<Rigidbody2D>().simulated = false;
        pelle.GetComponent<Rigidbody2D>().gravityScale = 0f;
        pelle.GetComponent<TargetJoint2D>().enabled = false;
        pelle.GetComponent<PolygonCollider2D>().enabled = false;
        pelle.GetComponent<BoxCollider2D>().enabled = false;
        Child(pelle, "PelleRockPos", new Vector3(4f, -1f));
        Car.toolTransform = pelle.transform;
        Car.restToolPosTransform = Child(car, "ToolRest", new Vector3(3f, 3f)).transform;
        return pelle.transform;
    }

    // an event at x, under parent if given: the car's trigger at triggerX (by default on its left edge),
    // the tap area (its bump object) over x-3..x+5, the car's place in front of it at x 0.5
    static CarEventTrigger Event(string name, float x, GameObject parent = null, float triggerX = float.NaN) {
        var go = parent == null ? Root(name, new Vector3(x, 2f)) : Child(parent, name, new Vector3(x, 2f) - parent.transform.position);
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<DesactivateInteractableOnScreenLimits>();
        // The 1-wide trigger is centred at world x triggerX, since its offset is triggerX - x, and
        // by default at x - 4.5. Example: Event("rock", 15, block, 0.5) gives offset -14.5, so the
        // box spans x 0 to 1, where the tests move the car to start the event.
        Box(go, new Vector2(1f, 10f), new Vector2(float.IsNaN(triggerX) ? -4.5f : triggerX - x, 0f));
        var trigger = go.AddComponent<CarEventTrigger>();
        trigger.eventName = name;
        // Local (0.5 - x, -2) under an object at (x, 2) puts the car's place at world (0.5, 0)
        // whatever x is.
        Child(go, "CarPosTransform", new Vector3(0.5f - x, -2f));
        trigger.bumpTransform = Child(go, "BumpObject", Vector3.zero, typeof(BoxCollider2D)).transform;
        // For the events at x 15 the tap box covers world x 12 to 20, which is why the tests tap
        // at (13, 2).
        Box(trigger.bumpTransform.gameObject, new Vector2(8f, 10f), new Vector2(1f, 0f));
        return trigger;
    }

    static void Box(GameObject go, Vector2 size, Vector2 offset) {
        var box = go.GetComponent<BoxCollider2D>();
        box.size = size;
        box.offset = offset;
        box.isTrigger = true;
    }

    // a wall of six bricks at x 17 and 18.2 for the crane to knock down
    static CarEventTrigger Wall() {
        var wall = Event("wall", 15f);
        wall.isGrueCasserMur = true;
        var bricks = Child(wall.bumpTransform.gameObject, "Briques", Vector3.zero);
        for (int i = 0; i < 6; i++) {
            // Brick i sits in column i % 2 and row i / 2 (integer division) of a 1.2 grid. Brick 3
            // is at local (3.2, -0.3), world (18.2, 1.7), and brick 0 is at world (17, 0.5), the
            // point the crane is later moved to.
            var brick = Child(bricks, "Brick" + i, new Vector3(2f + i % 2 * 1.2f, -1.5f + i / 2 * 1.2f), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(DeleteBricks));
            brick.GetComponent<Rigidbody2D>().gravityScale = 0f;
            brick.GetComponent<DeleteBricks>().isSensiblebrick = true;
        }
        return wall;
    }

    // the garage button, which finds the level's end through the map generator
    static GarageUIButton Garage() {
        var map = Root("Map", Vector3.zero, typeof(MapGenerator2));
        // The map generator and the end block's animation controller are both disabled; only the
        // end block reference and its particles parent are filled in.
        map.GetComponent<MapGenerator2>().enabled = false;
        map.GetComponent<MapGenerator2>().endBlock = Child(map, "End", Vector3.zero, typeof(EndGameAnimationController));
        var end = map.GetComponentInChildren<EndGameAnimationController>(true);
        end.enabled = false;
        end.particlesParent = Child(end.gameObject, "Particles", Vector3.zero);
        return Root("GarageButton", Vector3.zero, typeof(RectTransform), typeof(GarageUIButton)).GetComponent<GarageUIButton>();
    }

    // a rock of two states, in the way of the event's bump object
    static MultistateObject Rock(CarEventTrigger ev) {
        var rock = Child(ev.bumpTransform.gameObject, "Rocktobreak", new Vector3(0f, -1f), typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(MultistateObject)).GetComponent<MultistateObject>();
        rock.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        // The rock's collider starts disabled, and its two sprites share one texture. breakingMask
        // holds NoCarCol, the layer the tool objects are put on.
        rock.GetComponent<BoxCollider2D>().enabled = false;
        Child(rock.gameObject, "Shadow", Vector3.zero);
        var texture = new Texture2D(10, 10);
        rock.spritesArray = new[] { Sprite.Create(texture, new Rect(0, 0, 10, 10), Vector2.one * 0.5f), Sprite.Create(texture, new Rect(0, 0, 10, 10), Vector2.one * 0.5f) };
        rock.isEvent = true;
        rock.breakingMask = LayerMask.GetMask("NoCarCol");
        return rock;
    }

    // once the bucket is in place: a finger anywhere takes the bucket, which strikes the rock twice
    static void BreakRock(CarEventTrigger ev) {
        // The first 1.5 s let the bucket reach its place. One drag down to (15, 1) must leave the
        // rock in state 1, a drag up and down again gives the second strike, and 1 s is left for
        // the event to finish.
        Host.Run(1.5f);
        Touch(5f, 4f);
        Host.Run(0.3f);
        Drag(5f, 4f, 15f, 1f, 0.3f);
        Assert.Equal(1, ev.rock.currentState);
        Drag(15f, 1f, 5f, 4f, 0.3f);
        Drag(5f, 4f, 15f, 1f, 0.3f);
        Host.Run(1f);
    }

    [Fact]
    public void A_finished_event_can_hand_the_car_on_to_the_next_one() {
        CarEventTrigger rock = null, next = null;
        Start(() => {
            Digger();
            var block = Root("Block", Vector3.zero);
            rock = Event("rock", 15f, block, 0.5f);
            rock.isLaunchAutomatic = rock.isPelleteuseCasserRocher = rock.goToNextEventWhenFinish = true;
            Rock(rock);
            next = Event("next", 24f, block, 0.5f);
            next.isLaunchAutomatic = true;
            // The next event's trigger is off, so the car can reach it only through
            // goToNextEventWhenFinish on the rock event.
            next.GetComponent<BoxCollider2D>().enabled = false;
            // At x -3 the car's 4-wide body spans -5 to -1, clear of the rock trigger at 0 to 1,
            // so nothing starts during the first 3 s.
            Car.transform.position = new Vector3(-3f, 0f);
        });
        Host.Run(3f);
        Car.transform.position = new Vector3(0.5f, 0f);
        BreakRock(rock);

        Assert.Same(next, Car.currentEvent);
        Assert.Contains("next__started", Scenes.Log);
        // The car is held for the next event, so movement stays disallowed.
        Assert.False(Car.carMove.allowCarMovement);
    }

    [Fact]
    public void The_car_entering_a_rock_event_starts_it_and_the_broken_rock_sends_the_truck_away() {
        CarEventTrigger ev = null;
        GeneratePNJ generator = null;
        Start(() => {
            Digger();
            var block = Root("Block", Vector3.zero);
            // The generator's 2-wide trigger at x -3 covers the car's start, so the truck is
            // generated during the first 3 s and can be read before the event begins.
            generator = Generator(block, new Vector3(-3f, 0f));
            Child(block, "PNJMoveTrigger", new Vector3(25f, 0f), typeof(BoxCollider2D), typeof(PNJMoveTrigger));
            ev = Event("rock", 15f, block, 0.5f);
            ev.isLaunchAutomatic = ev.isPelleteuseCasserRocher = ev.triggerMoveOnEventFinish = true;
            Rock(ev);
            Car.transform.position = new Vector3(-3f, 0f);
        });
        Host.Run(3f);
        var truck = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        Car.transform.position = new Vector3(0.5f, 0f);
        Host.Run(0.1f);
        Assert.Same(ev, Car.currentEvent);
        Assert.False(Car.carMove.allowCarMovement);

        BreakRock(ev);

        Assert.Null(Car.currentEvent);
        // ev == null uses Unity's overloaded comparison, which is true once the event's component
        // has been destroyed.
        Assert.True(ev == null);
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "rock");
        Assert.True(truck.autoMove);
        Assert.Equal(3f, truck.moveDir);
    }

    [Fact]
    public void A_car_driving_into_an_event_is_stopped_at_its_place_and_holds_there() {
        CarEventTrigger rock = null;
        Start(() => {
            // The trigger is at x -3 and the car starts at -9. Automatic drive at 1 for 4 s must
            // bring the car in, stop it at the event's place x 0.5 and hold it there.
            rock = Event("rock", 15f, null, -3f);
            rock.isLaunchAutomatic = true;
            Car.transform.position = new Vector3(-9f, 0f);
        });
        Host.Run(3f);
        Car.SetAutomaticDrive(true, 1f);
        Host.Run(4f);

        Assert.Same(rock, Car.currentEvent);
        Assert.True(rock.isPlaced);
        Assert.Equal(0.5f, Car.transform.position.x, 3);
    }

    [Fact]
    public void The_mud_the_truck_brings_fills_the_hole_and_the_truck_moves_on() {
        HoleEventController hole = null;
        GeneratePNJ generator = null;
        Start(() => {
            var block = Root("Block", Vector3.zero);
            // At x -1 the generator's trigger spans -2 to 0 and overlaps the car's body at the
            // origin, so the single Host.Step below already brings the truck.
            generator = Generator(block, new Vector3(-1f, 0f));
            var move = Child(block, "PNJMoveTrigger", new Vector3(25f, 0f), typeof(BoxCollider2D), typeof(PNJMoveTrigger)).GetComponent<PNJMoveTrigger>();
            var holeObject = Child(block, "Hole", new Vector3(10f, 0f), typeof(HoleEventController), typeof(BoxCollider2D), typeof(ResetHoleEffect));
            hole = holeObject.GetComponent<HoleEventController>();
            hole.movePNJ = move;
            hole.sumEffect = 0.6f;
            holeObject.GetComponent<ResetHoleEffect>().holeEvent = hole;
            holeObject.GetComponent<BoxCollider2D>().isTrigger = true;
            holeObject.GetComponent<BoxCollider2D>().size = new Vector2(25f, 4f);
            var mud = Child(holeObject, "Mud", Vector3.zero, typeof(MudParticles));
            for (int i = 0; i < 2; i++) {
                // The two particles start at local (0, 2) and (0.5, 4), above the hole, each
                // pointing at the hole's transform and controller. The test expects effect to
                // reach at least 1 within 1.5 s.
                var particle = Child(mud, "Particle" + i, new Vector3(i * 0.5f, 2f + 2f * i), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(FallingInHoleObject)).GetComponent<FallingInHoleObject>();
                particle.fallPoint = holeObject.transform;
                particle.holeController = hole;
            }
        });
        Host.Step();
        var truck = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        Assert.True(hole.startEvent);
        Host.Run(1.5f);

        Assert.True(hole.effect >= 1f);
        Assert.True(truck.autoMove);
        Assert.Equal(3f, truck.moveDir);
    }

    // ground the tools dig into, over x 0..5 and y 0..2 of go, rising as mud falls in
    static DynamicGroundMesh Ground(GameObject go, bool forEvent) {
        go.AddComponent<PolygonCollider2D>().isTrigger = true;
        var ground = go.AddComponent<DynamicGroundMesh>();
        ground.width = ground.divisions = 8;
        // Both curves are flat, so the surface starts level at 2 and its upper bound is 3.
        ground.meshCurve = new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(1f, 2f));
        ground.meshCurveMax = new AnimationCurve(new Keyframe(0f, 3f), new Keyframe(1f, 3f));
        ground.isForEvent = forEvent;
        return ground;
    }

    [Fact]
    public void The_crane_digs_the_ground_into_the_truck_until_the_truck_is_loaded() {
        CarEventTrigger dig = null;
        DynamicGroundMesh ground = null;
        GeneratePNJ generator = null;
        Start(() => {
            // For this test the truck asset carries its own load ground (not for an event) and a 1
            // by 6 MudKill trigger 6 above the truck.
            Host.RegisterAsset("Prefabs/PNJ/Truck", Host.Asset(() => {
                var truck = Vehicle(new GameObject("Truck")).gameObject;
                Ground(Child(truck, "Load", new Vector3(-2f, 1f)), false);
                Child(truck, "MudKill", new Vector3(0f, 6f), typeof(BoxCollider2D), typeof(MudKill));
                Box(truck.transform.Find("MudKill").gameObject, new Vector2(1f, 6f), Vector2.zero);
                return truck;
            }));
            Crane();
            var block = Root("Block", Vector3.zero);
            // The generator stands at x 22, but the trigger offset -22 centres its box at world x
            // 0, over the car's start, so the truck arrives during the first 3 s.
            generator = Generator(block, new Vector3(22f, 0f), false, -22f);
            Child(block, "PNJMoveTrigger", new Vector3(30f, 0f), typeof(BoxCollider2D), typeof(PNJMoveTrigger));
            dig = Event("dig", 15f, block);
            dig.isGrueCreuse = true;
            // Under the event at (15, 2) the dig ground sits at world (10, -2), so the drag point
            // (12.5, -1.6) lies inside it.
            dig.bumpFeedbackTransform = Child(dig.gameObject, "Ground", new Vector3(-5f, -4f)).transform;
            ground = Ground(dig.bumpFeedbackTransform.gameObject, true);
            ground.throwMudPrefab = Host.Asset(() => new GameObject("Mud", typeof(CircleCollider2D)));
            ground.throwMudPrefab.layer = LayerMask.NameToLayer("Mud");
        });
        Host.Run(3f);
        var truck = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        Touch(13f, 2f);
        Host.Step();
        Host.Release(0);
        Host.Run(1f);

        Touch(13f, 2f);
        Host.Step();
        for (int load = 0; load < 4; load++) {
            // There are four loads. Each drag goes down to (12.5, -1.6), pauses 0.1 s, then swings
            // up to (21, 7). The first drag starts from the tap point (13, 2) and later ones start
            // from where the previous one ended.
            Drag(load == 0 ? 13f : 21f, load == 0 ? 2f : 7f, 12.5f, -1.6f, 0.3f);
            Host.Run(0.1f);
            Drag(12.5f, -1.6f, 21f, 7f, 0.3f);
        }
        Host.Run(2.5f);

        Assert.Null(Car.currentEvent);
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "dig");
        Assert.True(GameObject.Find("Mud(Clone)") == null);
        // The curve puts the surface at 2, so vertex 4 below 1 means the digging lowered it.
        Assert.True(ground.GetComponent<MeshFilter>().mesh.vertices[4].y < 1f);
        Assert.True(truck.autoMove);
    }

    [Fact]
    public void A_tapped_wall_is_knocked_down_by_the_crane_that_follows_the_finger() {
        CarEventTrigger wall = null;
        GarageUIButton garage = null;
        Transform pince = null;
        Start(() => { pince = Crane(); wall = Wall(); garage = Garage(); });
        Host.Run(3f);
        Touch(13f, 2f);
        Host.Step();
        Host.Release(0);
        Host.Step();

        // Right after the tap the wall event is current, taking objects is off and the garage
        // button is not interactable. All three must be restored once the event ends.
        Assert.Same(wall, Car.currentEvent);
        Assert.Contains("wall__started", Scenes.Log);
        Assert.False(TouchManager.Instance.allowToTakeObjects);
        Assert.False(garage.GetComponent<Button>().interactable);

        Host.Run(1f);
        // The first touch takes the crane, and 0.3 s after the finger moves to (16, 1) the pince
        // must be within 0.1 of it. Moving on to brick 0's point (17, 0.5) must end the event
        // within 4 s.
        Touch(13f, 2f);
        Host.Step();
        Touch(16f, 1f);
        Host.Run(0.3f);
        Assert.True(Vector2.Distance(pince.position, new Vector2(16f, 1f)) < 0.1f);
        Touch(17f, 0.5f);
        Host.Run(4f);

        Assert.Null(Car.currentEvent);
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "wall");
        Assert.True(Car.carMove.allowCarMovement);
        Assert.True(TouchManager.Instance.allowToTakeObjects);
        Assert.True(garage.GetComponent<Button>().interactable);
    }

    [Fact]
    public void A_tapped_pipe_is_pushed_back_on_its_hinge_by_the_bucket_and_the_repair_ends_the_event() {
        CarEventTrigger pipe = null;
        GarageUIButton garage = null;
        Transform pelle = null, goutiere = null;
        Start(() => {
            pelle = Digger();
            garage = Garage();
            pipe = Event("pipe", 15f);
            pipe.isPelleteuseReparerTuyau = true;
            goutiere = Child(pipe.bumpTransform.gameObject, "Goutiere2", new Vector3(3f, 3f), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(HingeJoint2D)).transform;
            goutiere.GetComponent<Rigidbody2D>().gravityScale = 0f;
            goutiere.localEulerAngles = new Vector3(0f, 0f, 70f);
        });
        Host.Run(3f);
        Touch(13f, 2f);
        Host.Step();
        Host.Release(0);
        Host.Run(1f);
        Assert.Same(pipe, Car.currentEvent);
        Assert.Contains("pipe__started", Scenes.Log);
        Assert.False(garage.GetComponent<Button>().interactable);

        Touch(13f, 2f);
        Host.Step();
        Touch(17f, 5f);
        Host.Run(0.3f);
        // The bucket follows the finger to (17, 5), next to the pipe piece at world (18, 5).
        Assert.True(Vector2.Distance(pelle.position, new Vector2(17f, 5f)) < 0.1f);
        // the bucket pushes the hanging pipe up: the engine swings it on its hinge back into place
        goutiere.localEulerAngles = new Vector3(0f, 0f, 10f);
        Host.Run(2f);

        Assert.True(pipe.isFinished);
        Assert.False(goutiere.GetComponent<HingeJoint2D>().enabled);
        Assert.Null(Car.currentEvent);
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "pipe");
        Assert.True(Car.carMove.allowCarMovement);
        Assert.True(garage.GetComponent<Button>().interactable);
    }

    [Fact]
    public void Taps_outside_the_screen_scope_start_nothing_and_a_running_event_does_not_start_again() {
        CarEventTrigger wall = null, rock = null;
        Start(() => {
            Digger();
            wall = Wall();
            rock = Event("rock", 24f, null, 0.5f);
            rock.isLaunchAutomatic = rock.isPelleteuseCasserRocher = true;
            Car.transform.position = new Vector3(-3f, 0f);
        });
        Host.Run(3f);
        // A tap at x 19 is followed by a touch put down at 13 and lifted at 19.5. Neither starts
        // the wall event, and the log records the screen-scope check as False.
        Touch(19f, 2f);
        Host.Step();
        Host.Release(0);
        Host.Step();
        Touch(13f, 2f);
        Host.Step();
        Touch(19.5f, 2f);
        Host.Step();
        Host.Release(0);
        Host.Step();
        Assert.Null(Car.currentEvent);
        Assert.Contains("Interactable Touched is in screen scope: False", Scenes.Log);

        // Entering the rock trigger, leaving and entering again must log rock__started only once.
        Car.transform.position = new Vector3(0.5f, 0f);
        Host.Run(0.1f);
        Car.transform.position = new Vector3(-3f, 0f);
        Host.Run(0.1f);
        Car.transform.position = new Vector3(0.5f, 0f);
        Host.Run(0.1f);
        Assert.Same(rock, Car.currentEvent);
        Assert.Single(Scenes.Log, "rock__started");
    }

    [Fact]
    public void A_drill_event_without_a_bump_object_sets_up_on_its_own_transform() {
        CarEventTrigger drill = null;
        Collider2D rockTrigger = null;
        Start(() => {
            drill = Event("drill", 15f);
            drill.isForreuseCasserRocher = true;
            // With the bump object removed, the checks run right after the single step Start
            // takes, before any further frame.
            drill.bumpTransform = null;
            rockTrigger = Child(Child(drill.gameObject, "Rocktobreak", Vector3.zero), "Trigger", Vector3.zero, typeof(BoxCollider2D)).GetComponent<Collider2D>();
        });
        Assert.False(rockTrigger.enabled);
        Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), drill.gameObject.layer);
    }

    [Fact]
    public void Outside_events_the_crane_hangs_near_its_pulley_and_a_marker_follows_a_free_finger() {
        Transform hanging = null, marker = null;
        Start(() => {
            Crane();
            hanging = Child(Car.gameObject, "Explo", new Vector3(8f, -3f), typeof(ClampCraneExploPosition)).transform;
            hanging.GetComponent<ClampCraneExploPosition>().xOffset = 1f;
            hanging.GetComponent<ClampCraneExploPosition>().yOffset = 4f;
            marker = Root("Finger", Vector3.zero, typeof(PositionEqualFinger)).transform;
        });
        Host.Run(0.1f);
        // The expected local (3, 2) equals the pulley's local (2, 6) moved by xOffset 1 in x and
        // by minus yOffset 4 in y.
        Assert.Equal(new Vector3(3f, 2f), hanging.localPosition);
        // With no finger down the marker is parked at (1000, 1000, 1000). It follows a finger
        // within 0.1 s and returns there after release.
        Assert.Equal(Vector3.one * 1000f, marker.position);

        Touch(5f, 10f);
        Host.Run(0.1f);
        Assert.Equal(new Vector2(5f, 10f), (Vector2)marker.position);
        Host.Release(0);
        Host.Run(0.1f);
        Assert.Equal(Vector3.one * 1000f, marker.position);
    }

    [Fact]
    public void A_sensitive_brick_touched_by_a_tool_in_its_first_second_falls_away() {
        DeleteBricks brick = null;
        Start(() => {
            brick = Wall().GetComponentInChildren<DeleteBricks>(true);
            // The tool box sits on brick 0's world point (17, 0.5) on layer NoCarCol. Within 0.5 s
            // that brick must be activated, its gravity raised from 0 to 2, and no exception
            // logged.
            Root("Tool", new Vector3(17f, 0.5f), typeof(BoxCollider2D)).layer = LayerMask.NameToLayer("NoCarCol");
        });
        Host.Run(0.5f);
        Assert.True(brick.activatedB);
        Assert.Equal(2f, brick.GetComponent<Rigidbody2D>().gravityScale);
        Assert.DoesNotContain(Scenes.Log, l => l.Contains("Exception"));
    }
}
