/*
 * Tests of the road scene's interactive scenery, built with the helpers Start, Root, Child, Touch,
 * Drag and Car, which are called unqualified through the static import of RoadEventsScene. Each
 * test builds its objects inside Start, lets a few frames run, and then moves a finger or the car
 * to check a response. The responses covered are physics props taken and thrown through
 * TouchManager, Spine animations started by touch or by the car, balloons and a sound, and a force
 * on particles. The two prop tests share the Prop builder.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static RoadEventsScene;

public class SceneryTests {
    // a prop lying at x 8 that a finger can take
    static Physicstouch Prop() {
        // The prop has no gravity, so it stays at x 8 until touched, and its TargetJoint2D starts
        // disabled; the last test expects it disabled again once a held prop is dropped.
        var prop = Root("Prop", new Vector3(8f, 0f), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(TargetJoint2D), typeof(SpriteRenderer), typeof(Physicstouch));
        prop.GetComponent<Rigidbody2D>().gravityScale = 0f;
        prop.GetComponent<TargetJoint2D>().enabled = false;
        return prop.GetComponent<Physicstouch>();
    }

    [Fact]
    public void A_prop_is_picked_up_carried_by_the_finger_and_thrown() {
        Physicstouch prop = null;
        Start(() => prop = Prop());
        Host.Run(0.1f);
        // A touch on the prop's own position adds it to objectsTaken.
        Touch(8f, 0f);
        Host.Step();
        Assert.Contains(prop, TouchManager.Instance.objectsTaken);

        // The finger drags from (8,0) to (11,3) over 0.3 seconds, and the prop must end within 1.5
        // units of the finger.
        Drag(8f, 0f, 11f, 3f, 0.3f);
        Assert.True(Vector2.Distance(prop.transform.position, new Vector2(11f, 3f)) < 1.5f);
        // Lifting finger 0 lets go of the prop. Its velocity keeps the drag's up-right direction,
        // its speed is at most 40, and it moves to the InteractableObjectGroundOnly layer.
        Host.Release(0);
        Host.Step();
        Assert.Empty(TouchManager.Instance.objectsTaken);
        var velocity = prop.GetComponent<Rigidbody2D>().velocity;
        Assert.True(velocity.x > 1f && velocity.y > 1f && velocity.magnitude <= 40f);
        Assert.Equal(LayerMask.NameToLayer("InteractableObjectGroundOnly"), prop.gameObject.layer);
    }

    [Fact]
    public void A_touched_animation_plays_and_holds_the_car_while_the_finger_is_down() {
        Animationtouch animation = null;
        Start(() => {
            animation = Root("Dog", new Vector3(8f, 0f), typeof(BoxCollider2D), typeof(Animationtouch)).GetComponent<Animationtouch>();
            // The Spine child holds the SkeletonAnimation that animation.skeleton is checked
            // through.
            Child(animation.gameObject, "Spine", Vector3.zero, typeof(SkeletonAnimation));
            animation.idleAnimationName = "idle";
            animation.touchAnimationName = "jump";
        });
        Host.Run(0.3f);
        // Before any touch, the idle animation plays.
        Assert.Equal("idle", animation.skeleton.AnimationName);
        Touch(8f, 0f);
        Host.Run(0.5f);
        Assert.Equal("jump", animation.skeleton.AnimationName);
        // While the finger is down, the touch animation plays and the car may not move.
        Assert.False(Car.carMove.allowCarMovement);

        Host.Release(0);
        Host.Step();
        // The car is freed one frame after release, but the idle animation comes back only later,
        // by 0.8 seconds.
        Assert.True(Car.carMove.allowCarMovement);
        Host.Run(0.8f);
        Assert.Equal("idle", animation.skeleton.AnimationName);
    }

    [Fact]
    public void The_car_passing_sets_off_the_building_the_balloons_and_a_sound_once() {
        SkeletonAnimation building = null;
        GameObject[] balloons = null;
        Start(() => {
            var trigger = Root("Building", new Vector3(10f, 0f), typeof(BoxCollider2D), typeof(TriggerSpineAnimation)).GetComponent<TriggerSpineAnimation>();
            building = Child(trigger.gameObject, "Spine", new Vector3(0f, 3f), typeof(SkeletonAnimation), typeof(BoxCollider2D)).GetComponent<SkeletonAnimation>();
            trigger.animationName = "open";
            trigger.idleAnimationName = "idle";
            var released = Root("Balloons", new Vector3(12f, 0f), typeof(BoxCollider2D), typeof(BalloonsTrigger)).GetComponent<BalloonsTrigger>();
            released.GetComponent<BoxCollider2D>().isTrigger = true;
            released.timeToMove = 0.1f;
            released.tweenSpeed = 0.3f;
            released.targetYMinMaxPos = new Vector2(10f, 12f);
            balloons = new[] { Child(released.gameObject, "Red", Vector3.zero), Child(released.gameObject, "Blue", Vector3.zero) };
            var bin = Root("Bin", new Vector3(14f, 0f), typeof(BoxCollider2D), typeof(PlaySoundOnContactWithCar)).GetComponent<PlaySoundOnContactWithCar>();
            bin.soundNames = new[] { "SFX/Bin" };
            // The clip is registered under the same name listed in soundNames, so the bin can find
            // it.
            Host.RegisterAsset("SFX/Bin", AudioClip.Create("SFX/Bin", 44100, 1, 44100, false));
        });
        Host.Run(0.1f);
        // Until the car arrives, the building's Spine animation is frozen with timeScale 0.
        Assert.Equal(0f, building.timeScale);

        Car.transform.position = new Vector3(12f, 0f);
        // Two physics steps let the triggers react to the moved car.
        Host.Step(2);
        Assert.Equal(1f, building.timeScale);
        Assert.Equal("open", building.AnimationName);
        // Exactly one AudioSource plays the bin clip.
        Assert.Single(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "SFX/Bin");
        Host.Run(1f);
        Assert.Equal("idle", building.AnimationName);
        // After a second, each balloon has risen at least to 10, the lower bound of
        // targetYMinMaxPos.
        Assert.All(balloons, b => Assert.True(b.transform.position.y >= 10f));

        // The car leaves and comes back after 1.2 seconds, and no sound plays the second time, so
        // the sound fires only once.
        Car.transform.position = Vector3.zero;
        Host.Run(1.2f);
        Car.transform.position = new Vector3(12f, 0f);
        Host.Step(2);
        Assert.DoesNotContain(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying);
    }

    [Fact]
    public void Mud_lying_in_a_stream_is_pushed_along() {
        Rigidbody2D mud = null;
        Start(() => {
            // The stream is a trigger area that pushes with a force of 50.
            var stream = Root("Stream", new Vector3(8f, 0f), typeof(BoxCollider2D), typeof(AddForceToParticles)).GetComponent<AddForceToParticles>();
            stream.GetComponent<BoxCollider2D>().isTrigger = true;
            stream.force = 50f;
            // The mud is on the "Mud" layer, has no gravity and starts inside the stream.
            mud = Root("Mud", new Vector3(8f, 0f), typeof(Rigidbody2D), typeof(CircleCollider2D)).GetComponent<Rigidbody2D>();
            mud.gravityScale = 0f;
            mud.gameObject.layer = LayerMask.NameToLayer("Mud");
        });
        Host.Run(1.1f);
        // After 1.1 seconds the mud has been pushed to the right only, and its vertical speed
        // stays zero.
        Assert.True(mud.velocity.x > 0.5f);
        Assert.Equal(0f, mud.velocity.y);
    }

    [Fact]
    public void While_objects_may_not_be_taken_a_prop_is_not_picked_up_and_one_held_is_dropped() {
        Physicstouch prop = null;
        Start(() => prop = Prop());
        Host.Run(0.1f);
        // With taking turned off, a touch on the prop leaves objectsTaken empty.
        TouchManager.Instance.allowToTakeObjects = false;
        Touch(8f, 0f);
        Host.Step();
        Assert.Empty(TouchManager.Instance.objectsTaken);
        // The finger is lifted, so the next touch starts fresh.
        Host.Release(0);
        Host.Step();

        TouchManager.Instance.allowToTakeObjects = true;
        Touch(8f, 0f);
        Host.Run(0.1f);
        Assert.Contains(prop, TouchManager.Instance.objectsTaken);
        // Turning taking off while the prop is held drops it within a tenth of a second and
        // disables its TargetJoint2D.
        TouchManager.Instance.allowToTakeObjects = false;
        Host.Run(0.1f);
        Assert.Empty(TouchManager.Instance.objectsTaken);
        Assert.False(prop.GetComponent<TargetJoint2D>().enabled);
    }
}
