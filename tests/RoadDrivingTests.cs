/*
 * Tests that load the road scene with RoadScene.Load, feed screen touches and run frames through
 * Host, then check the car's drive state, the camera, the help arrow and the car's contact flags.
 * Piece and Put place road pieces and move the car onto them, stepping frames so trigger and
 * collision callbacks have run before each check.
 */
using UnityEngine;
using Xunit;

public class RoadDrivingTests {
    /// <summary>
    /// Touch points in screen pixels: Left and TopLeft share x 100 and TopLeft is higher. The tests
    /// expect Right to drive forward, Left to drive backward and TopLeft to drive nothing.
    /// </summary>
    static readonly Vector2 Right = new Vector2(1900f, 1100f), Left = new Vector2(100f, 700f), TopLeft = new Vector2(100f, 1400f);

    [Fact]
    public void A_touch_drives_the_car_on_its_wheel_motors_and_a_release_brakes() {
        var car = RoadScene.Load();
        Host.Touch(0, Right);
        Host.Run(1f);
        Assert.Equal(1f, car.moveDir);
        Assert.True(car.wheelJoints[0].useMotor);
        // Driving toward +x sets the motor to minus dirSpeed, so motorSpeed has the opposite sign
        // to moveDir.
        Assert.Equal(-car.dirSpeed, car.wheelJoints[0].motor.motorSpeed);
        // The motor speed in degrees per second, times Deg2Rad, gives radians per second, and
        // times 0.5 gives the rim speed of a wheel of radius 0.5. For example, dirSpeed 360 gives
        // about 3.142, checked to 3 decimals.
        Assert.Equal(car.dirSpeed * Mathf.Deg2Rad * 0.5f, car.carRigidbody2D.velocity.x, 3);
        Assert.True(car.transform.position.x > RoadScene.Start.x + 2f);

        // After release, moveDir is 0 and the brake sound plays within 0.1 s. Within another
        // second dirSpeed has fallen to 0 and the motor is off, and the car then keeps its x for
        // 0.5 s.
        Host.Release(0);
        Host.Run(0.1f);
        Assert.Equal(0f, car.moveDir);
        Assert.True(RoadScene.Playing(RoadScene.Brake));
        Host.Run(1f);
        Assert.Equal(0f, car.dirSpeed);
        Assert.False(car.wheelJoints[0].useMotor);
        float stopped = car.transform.position.x;
        Host.Run(0.5f);
        Assert.Equal(stopped, car.transform.position.x);

        Host.Touch(0, Left);
        Host.Run(0.5f);
        Assert.Equal(-1f, car.moveDir);
        Assert.True(car.carRigidbody2D.velocity.x < 0f);
        // With playBrakeSounds off, the same release must not start the brake sound.
        car.playBrakeSounds = false;
        Host.Release(0);
        Host.Run(0.1f);
        Assert.Equal(0f, car.moveDir);
        Assert.False(RoadScene.Playing(RoadScene.Brake));

        Host.Touch(0, TopLeft);
        Host.Run(0.2f);
        Assert.Equal(0f, car.moveDir);
        // Automatic drive at 0.5 overrides the touch: a Left touch, which gave -1 above, now
        // leaves moveDir at 0.5.
        car.SetAutomaticDrive(true, 0.5f);
        Host.Touch(0, Left);
        Host.Run(0.2f);
        Assert.Equal(0.5f, car.moveDir);
    }

    [Fact]
    public void The_camera_follows_with_a_speed_zoom_then_turns_to_an_event() {
        var car = RoadScene.Load();
        var camera = Camera.main;
        float zoom = camera.orthographicSize, x = camera.transform.position.x;
        Host.Touch(0, Right);
        Host.Run(1.5f);
        Assert.True(camera.transform.position.x > x + 2f);
        Assert.True(camera.orthographicSize > zoom + 1f);
        Host.Release(0);

        var anchor = new GameObject("EventCamera").transform;
        anchor.position = new Vector3(30f, 8f, 0f);
        var holder = new GameObject("Event");
        holder.SetActive(false);
        var roadEvent = holder.AddComponent<CarEventTrigger>();
        roadEvent.carScript = car;
        roadEvent.screenPosTransform = anchor;
        roadEvent.screenZoom = 30f;
        // StartEvent is called on a component whose object was never activated. After 3 s the
        // camera must sit at the anchor's x and y with screenZoom as its size, compared at
        // precision 0, that is rounded to whole units.
        roadEvent.StartEvent();
        Host.Run(3f);
        Assert.Equal(30f, camera.orthographicSize, 0);
        Assert.Equal(30f, camera.transform.position.x, 0);
        Assert.Equal(8f, camera.transform.position.y, 0);
    }

    [Fact]
    public void The_help_arrow_fades_out_under_a_touch_and_back_in_after_the_idle_time() {
        RoadScene.Load();
        var arrow = Object.FindObjectOfType<HelpMovementCanvas>().GetComponent<CanvasGroup>();
        // Traced timings: after 1 s idle the arrow is at 0.6, and 2 s under a touch bring it to 0.
        // It is still 0 at 0.8 s after release and back at 0.6 by 1.8 s after release.
        Host.Run(1f);
        Assert.Equal(0.6f, arrow.alpha, 2);
        Host.Touch(0, Right);
        Host.Run(2f);
        Assert.Equal(0f, arrow.alpha, 2);
        Host.Release(0);
        Host.Run(0.8f);
        Assert.Equal(0f, arrow.alpha, 2);
        Host.Run(1f);
        Assert.Equal(0.6f, arrow.alpha, 2);
    }

    static GameObject Piece(string name, string layer, float x, float y, float width, float height, bool trigger, params System.Type[] components) {
        var piece = new GameObject(name, components);
        piece.layer = LayerMask.NameToLayer(layer);
        piece.transform.position = new Vector3(x, y, 0f);
        var box = piece.GetComponent<BoxCollider2D>() ?? piece.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return piece;
    }

    static void Put(WheelJointCarMovement car, float x, float y = 1.5f) {
        // The three physics steps after the move let trigger and collision callbacks run before
        // the caller reads any flag.
        car.transform.position = new Vector3(x, y, 0f);
        Host.Step(3);
    }

    [Fact]
    public void The_cars_parts_answer_the_pieces_of_the_road() {
        // Each piece sits apart so the car meets it alone: NoTouch at x 8, beton at 12, Ramp at 16
        // below wheel height, DigZone at y -20 and Spring at 19. The car goes back to the empty
        // spot at x 3 between checks.
        var car = RoadScene.Load(carID: 3);
        Piece("NoTouch", "NoCarTouch", 8f, 1.5f, 2f, 10f, true);
        Piece("beton", "Default", 12f, 1.5f, 1f, 3f, false);
        Piece("Ramp", "Ramp", 16f, -0.5f, 1f, 1f, false);
        var dig = Piece("DigZone", "Default", 8f, -20f, 6f, 4f, false, typeof(TrailRenderer), typeof(DiggingController));
        var spring = Piece("Spring", "Default", 19f, 1.5f, 1f, 3f, true, typeof(MakeCarJump), typeof(Spine.Unity.SkeletonAnimation));
        Host.Step(10);

        Put(car, 8f);
        Assert.False(car.IsInteractable);
        Put(car, 3f);
        Assert.True(car.IsInteractable);

        Put(car, 12f);
        Assert.True(car.isTouchingBeton);
        Assert.True(car.GetComponentInChildren<CarBodyCollision>().bodyColliding);
        Put(car, 3f);
        Assert.False(car.isTouchingBeton);

        // At x 15 only the wheel at index 1 reaches the ramp at 16, so the two wheel flags differ.
        Put(car, 15f);
        Assert.True(car.wheels[1].GetComponent<WheelCollision>().touchingRamp);
        Assert.False(car.wheels[0].GetComponent<WheelCollision>().touchingRamp);
        Assert.True(car.wheelsTouchingRamp[1]);
        Put(car, 3f);
        Assert.False(car.wheels[1].GetComponent<WheelCollision>().touchingRamp);

        // With y -20 the car drops into the DigZone, where the body's gravity is 0 and the zone's
        // TrailRenderer is switched on.
        Put(car, 8f, -20f);
        Assert.True(car.isDigging);
        Assert.Equal(0f, car.carRigidbody2D.gravityScale);
        Assert.True(dig.GetComponent<TrailRenderer>().enabled);
        Put(car, 3f);
        Assert.False(car.isDigging);

        Put(car, 19f);
        Assert.True(car.isJumping);
        Assert.False(car.allowLifting);
        Assert.True(car.carRigidbody2D.velocity.y > 0f);
        Assert.Equal("ressort_on", spring.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationName);
        Host.Run(1.1f);
        Assert.False(car.isJumping);
        Assert.True(car.allowLifting);
    }
}
