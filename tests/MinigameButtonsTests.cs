/*
 * Tests the minigame exit buttons on the paint shop and pizza scenes, using MinigameScenes'
 * world-position touches and its Logged reader for the last Firebase event. Enter adds a tutorial
 * hand and a wobbling object to the paint shop, so the tests can see that finishing stops them.
 * One test taps the done button, one clicks the back button, and one slides a finger off the done
 * button before release.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinigameScenes;

public class MinigameButtonsTests {
    // the paint shop with a drag-and-drop tutorial and a wobbling object beside its done button
    static PaintshopTests.Paintshop Enter(out TutorialPlaceSpawnedObject tutorial, out PingPongRotationInRandomTime wobble) {
        // Out parameters cannot be used inside a lambda, so the build callback fills these locals
        // and they are copied out afterwards.
        TutorialPlaceSpawnedObject t = null;
        PingPongRotationInRandomTime w = null;
        var shop = PaintshopTests.Enter(0, root => {
            // The true argument includes inactive objects in the search.
            root.GetComponentInChildren<EndMinigameButton>(true).endPingPongMovements = true;
            t = Program.Child(root, "Tutorial").AddComponent<TutorialPlaceSpawnedObject>();
            t.animate = true;
            t.objectToMove = Sprite(t.gameObject, "Hand", Vector3.zero);
            t.endPos = Program.Child(t.gameObject, "End").transform;
            t.endPos.position = new Vector3(2f, 0f, 0f);
            w = Program.Child(root, "Wobble").AddComponent<PingPongRotationInRandomTime>();
            w.randomTimerMoveRange = new Vector2(0.1f, 0.2f);
            // 100 rotations at 0.1 to 0.2 s each keep the wobble going for longer than any of the
            // runs here.
            w.numOfRotations = 100;
        });
        tutorial = t;
        wobble = w;
        return shop;
    }

    static RectTransform Back() { return Object.FindObjectOfType<LoadSceneOnClickCanvas>().GetComponent<RectTransform>(); }

    [Fact]
    public void The_done_button_leaves_for_the_road_and_stops_the_tutorial_and_the_wobbles() {
        var shop = Enter(out var tutorial, out var wobble);
        Host.Run(0.5f);
        Assert.True(ELLEDEX.Tween.HasTweenOfType(wobble.gameObject, TweenAction.ROTATE_Z));
        Assert.NotEqual(Vector3.zero, tutorial.objectToMove.transform.position);

        // Tapping done logs the road's screen view at once, disables the back and done buttons,
        // and stops both the tutorial and the wobble's tween.
        Tap(shop.done.transform.position);
        Assert.Equal("screen_name=road,screen_class=Game", Logged("screen_view"));
        Assert.False(Back().GetComponent<Button>().interactable);
        Assert.False(tutorial.animate || wobble.animate);
        Assert.False(ELLEDEX.Tween.HasTweenOfType(wobble.gameObject, TweenAction.ROTATE_Z));
        Assert.False(shop.done.IsInteractable);
        Host.Run(1.6f);
        Assert.Equal(-150f, Back().anchoredPosition.x);
        Assert.True(Object.FindObjectOfType<WheelJointCarMovement>().autoMove);
        NoExceptions();
    }

    [Fact]
    public void The_back_button_logs_its_screen_and_fades_to_the_road_with_its_sound() {
        MinigameScenes.Enter(CCScenesManager.SceneName_Pizza, scene => CameraAndBackButton().SetActive(true));
        var back = Object.FindObjectOfType<LoadSceneOnClickCanvas>();
        back.GetComponent<Button>().OnPointerClick(null);
        Assert.Equal("screen_name=garage,screen_class=Game", Logged("screen_view"));
        Assert.True(CCScenesManager.Instance.isFading);
        Assert.Contains(SoundManager.Instance.GetComponents<AudioSource>(), a => a.isPlaying && a.clip == Resources.Load<AudioClip>(back.onClickSound));
        BackOnTheRoad();
    }

    [Fact]
    public void A_finger_lifted_off_the_done_button_ends_nothing() {
        var shop = Enter(out var tutorial, out var wobble);
        Touch(shop.done.transform.position);
        Host.Step(2);
        // The finger moves 2 units to the right before release, so it is lifted away from where it
        // went down.
        Touch(shop.done.transform.position + new Vector3(2f, 0f, 0f));
        Host.Step(2);
        Host.Release(0);
        Host.Run(1.5f);
        Assert.True(shop.done.IsInteractable && tutorial.animate && wobble.animate);
        Assert.True(Back().GetComponent<Button>().interactable);
        Assert.False(Object.FindObjectOfType<WheelJointCarMovement>().autoMove);
        // Null means that no screen_view was logged at all.
        Assert.Null(Logged("screen_view"));
    }
}
