/*
 * Drives TouchManager with simulated fingers on a road scene. Start builds an orthographic camera
 * of size 5 at z -10, the touch manager and a TestIInteractable with a 2D box collider, then steps
 * once; Count reads how many times a line appears in the log. The tests cover a touch that begins,
 * drags and ends on the box, single-touch mode keeping the first finger, no dispatch while
 * IsLoadingScene is set, refusal of a touch past the screen limits, and ForceTouchEnd ending a
 * held touch once.
 */
using EvraLio.Interfaces;
using UnityEngine;
using Xunit;

public class TouchDispatchTests {
    static readonly Vector2 Center = new Vector2(1024f, 768f);

    // a road scene with its camera, the touch manager and the program's test interactable at the screen centre
    static TestIInteractable Start() {
        TestIInteractable interactable = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.orthographicSize = 5f;
            camera.transform.position = new Vector3(0f, 0f, -10f);
            new GameObject("TouchManager").AddComponent<TouchManager>();
            interactable = new GameObject("Box", typeof(BoxCollider2D)).AddComponent<TestIInteractable>();
        });
        Host.Step();
        return interactable;
    }

    static int Count(string line) { return Scenes.Log.FindAll(l => l == line).Count; }

    [Fact]
    public void A_touch_on_an_interactable_begins_follows_and_ends_it() {
        var box = Start();
        Host.Touch(0, Center);
        Host.Step();
        Assert.Equal(1, Count("Touch Began"));

        // Size 5 puts 10 world units across the screen height; the box moving exactly 1 unit for a
        // 153.6 pixel drag gives 153.6 pixels per unit.
        Host.Touch(0, Center + new Vector2(153.6f, 0f));
        Host.Run(0.1f);
        Assert.True((Vector2)box.transform.position == new Vector2(1f, 0f));

        Host.Release(0);
        Host.Step();
        Assert.Equal(1, Count("Touch Ended"));
        Assert.Empty(TouchManager.Instance.currentTouches);
    }

    [Fact]
    public void In_single_touch_mode_one_finger_holds_the_selection() {
        var box = Start();
        // Multitouch is turned off and a step taken before touching; a second finger on the same
        // box starts no second touch, and the selection stays with finger 0 until it lifts.
        TouchManager.Instance.allowMultitouch = false;
        Host.Step();
        Host.Touch(0, Center);
        Host.Step();
        Host.Touch(1, Center);
        Host.Step();

        Assert.Equal(1, Count("Touch Began"));
        Assert.Equal(0, TouchManager.Instance.CurrentSingleTouchID);
        Assert.Same(box, TouchManager.Instance.currentInteractableSelected);
        Host.Release(0);
        Host.Step();
        Assert.Null(TouchManager.Instance.currentInteractableSelected);
    }

    [Fact]
    public void Nothing_is_dispatched_while_a_scene_is_loading() {
        Start();
        // While IsLoadingScene is set, a touch is neither logged nor added to currentTouches.
        TouchManager.Instance.IsLoadingScene = true;
        Host.Touch(0, Center);
        Host.Step();

        Assert.Equal(0, Count("Touch Began"));
        Assert.Empty(TouchManager.Instance.currentTouches);
    }

    [Fact]
    public void A_touch_outside_the_screen_limits_is_refused() {
        var box = Start();
        box.gameObject.AddComponent<DesactivateInteractableOnScreenLimits>();
        // The touch at x 204.8 lies 819.2 pixels left of Center, which at 153.6 pixels per unit is
        // 5.3333 units, so it lands on the box placed there; the screen-limit component then
        // refuses it.
        box.transform.position = new Vector3(-5.3333f, 0f, 0f);
        Host.Touch(0, new Vector2(204.8f, 768f));
        Host.Step();
        Assert.Equal(0, Count("Touch Began"));
        // The refused touch still has an entry in currentTouches with no interactable, and it is
        // removed on release without a Touch Ended line.
        Assert.Null(TouchManager.Instance.currentTouches[0].interactableSelected);

        Host.Release(0);
        Host.Step();
        Assert.Equal(0, Count("Touch Ended"));
        Assert.Empty(TouchManager.Instance.currentTouches);
    }

    [Fact]
    public void ForceTouchEnd_ends_a_held_touch_once() {
        var box = Start();
        Host.Touch(0, Center);
        Host.Step();

        // ForceTouchEnd on the box's transform returns true and logs the end at once; lifting the
        // finger afterwards logs nothing more.
        Assert.True(box.transform.ForceTouchEnd());
        Assert.Equal(1, Count("Touch Ended"));
        Host.Release(0);
        Host.Step();
        Assert.Equal(1, Count("Touch Ended"));
    }
}
