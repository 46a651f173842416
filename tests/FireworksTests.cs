/*
 * Tests the fireworks minigame in the Destroyer scene. Enter builds the scene. Each test drags
 * fireworks from the spawners onto the ramp, taps the plunger, and checks the controller state,
 * the pooled fireworks and the structure's bodies. It also checks the screen positions of the
 * spawners and the button, and the finish event logged once the road loads again.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static MinigameScenes;

public class FireworksTests {
    // the Destroyer scene: two firework spawners on the random platform selector, the structure it
    // instantiates (pieces on 3D bodies, a ramp), the pooler and the plunger
    class Fireworks {
        public DestroyerSceneController controller;
        public InteractableObjectSpawner[] spawners = new InteractableObjectSpawner[2];
        public DynamitePooler pooler;
        public EndMinigameButton plunger;
        public DestroyerPlatforms platforms;
    }

    /// <summary>
    /// The ramp centre. The two pieces sit at Ramp + (-1, -1, 0) and Ramp + (1, -1, 0), which is
    /// (-1, -2, 0) and (1, -2, 0), and the 4 x 1 ramp spans x -2 to 2.
    /// </summary>
    static readonly Vector3 Ramp = new Vector3(0f, -1f, 0f);

    /// <summary>
    /// max becomes the controller's maxNumberOfFireworks, 3 by default, and the controller waits 1
    /// s after the explosion before loading the next scene.
    /// </summary>
    static Fireworks Enter(int max = 3) {
        var f = new Fireworks();
        MinigameScenes.Enter(CCScenesManager.SceneName_Fireworks, scene => {
            var common = CameraAndBackButton();
            var root = Root("Destroyer");
            var c = f.controller = root.AddComponent<DestroyerSceneController>();
            c.maxNumberOfFireworks = max;
            c.timeToWaitAfterExplodedBeforeLoadNewScene = 1f;
            c.explodeFireworkSounds = new[] { "SFX/Fireworks/Explode" };
            c.whistleSounds = new[] { "SFX/Fireworks/Whistle" };
            f.pooler = Program.Child(root, "Pooler").AddComponent<DynamitePooler>();

            // The pieces go on the Platform layer, and each firework's constructionMask has just
            // that layer's bit set.
            var piece = LayerMask.NameToLayer("Platform");
            var platform = Host.Asset(() => {
                var go = new GameObject("Platform", typeof(DestroyerPlatforms));
                for (int i = 0; i < 2; i++) {
                    var p = Program.Child(go, "Piece" + i, typeof(Rigidbody), typeof(BoxCollider), typeof(PlatformSound));
                    p.layer = piece;
                    p.transform.position = Ramp + new Vector3(2f * i - 1f, -1f, 0f);
                }
                var ramp = Program.Child(go, "Ramp", typeof(BoxCollider2D));
                ramp.layer = LayerMask.NameToLayer("Ramp");
                ramp.transform.position = Ramp;
                ramp.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
                return go;
            });
            var dynamite = Host.Asset(() => {
                var go = new GameObject("Firework", typeof(SpriteRenderer), typeof(BoxCollider2D));
                go.GetComponent<SpriteRenderer>().sprite = Square();
                var d = go.AddComponent<DynamiteSpawned>();
                d.constructionMask = 1 << piece;
                // This is the object each firework clones when it explodes; one test counts three
                // "Explosion(Clone)" objects.
                d.particlesExplosion = new GameObject("Explosion");
                return go;
            });
            var selector = Program.Child(root, "Spawners");
            selector.AddComponent<DestroyerPlatformRandomSelector>().platformPrefabs = new[] { platform };
            // The same platform is used in both the small and big lists, so the selector's choice
            // doesn't change the structure.
            selector.GetComponent<DestroyerPlatformRandomSelector>().platformPrefabsBig = new[] { platform };
            selector.AddComponent<PingPongRotationInRandomTime>();
            for (int i = 0; i < 2; i++) {
                var spawner = Sprite(selector, "Spawner" + i, Vector3.zero, typeof(BoxCollider2D), typeof(PlaceObjectInScreenSpace), typeof(MakeNotInteractableIfTouchingSomething));
                var place = spawner.GetComponent<PlaceObjectInScreenSpace>();
                // Spawner 0 sits at x 15 and spawner 1 at x 15 + 70 = 85, both at y 20, with the
                // same values for the small ratio.
                place.xPosition = place.xPositionSmallRatio = 15f + 70f * i;
                place.yPosition = place.yPositionSmallRatio = 20f;
                var s = f.spawners[i] = spawner.AddComponent<InteractableObjectSpawner>();
                s.spawnedObject = dynamite;
                s.spawnedObjectsParent = f.pooler.transform;
            }

            var plunger = Sprite(root, "Plunger", Vector3.zero, typeof(BoxCollider2D), typeof(ScaleObjectInScreenSpace));
            plunger.GetComponent<ScaleObjectInScreenSpace>().yProportion = plunger.GetComponent<ScaleObjectInScreenSpace>().smallRatioYProportion = 10f;
            var button = plunger.AddComponent<PlaceObjectInScreenSpace>();
            // The plunger's configured position is 80, 80.
            button.xPosition = button.xPositionSmallRatio = button.yPosition = button.yPositionSmallRatio = 80f;
            c.explosionButton = button;
            f.plunger = plunger.AddComponent<EndMinigameButton>();

            // Activated only after every field above is set.
            common.SetActive(true);
            root.SetActive(true);
        });
        // Looked up after entering, because the platform is instantiated by the selector.
        f.platforms = Object.FindObjectOfType<DestroyerPlatforms>();
        return f;
    }

    static Vector3 At(Component c) { return c.transform.position; }

    [Fact]
    public void Fireworks_are_placed_the_plunger_explodes_them_and_the_road_loads() {
        var f = Enter();
        Assert.Contains(Scenes.Log, l => l.Contains("minigame_fireworks_started"));
        // On entry the button's x is 115. It reaches its configured 80 once placing begins, and 50
        // once the maximum is placed.
        Assert.Equal(115f, f.controller.explosionButton.GetXPosition());
        // The pieces start as triggers and only become solid when the explosion starts.
        Assert.True(f.platforms.bcrs.All(b => b.isTrigger));

        Drag(At(f.spawners[0]), Ramp);
        Drag(At(f.spawners[1]), Ramp + Vector3.right);
        Host.Step();
        // Right after the two drops the controller is moving the exploder, and half a second later
        // it is placing fireworks.
        Assert.Equal(DestroyerSceneController.DestroyerState.movingDynamiteExploder, f.controller.destroyerState);
        Host.Run(0.5f);
        Assert.Equal(DestroyerSceneController.DestroyerState.placingDynamite, f.controller.destroyerState);
        Assert.Equal(80f, f.controller.explosionButton.GetXPosition());

        Drag(At(f.spawners[0]), Ramp - Vector3.right);
        Host.Run(2f);
        // The third firework reaches the maximum of 3, so both spawners stop taking touches,
        // spawner 1 moves from y 20 to -35, and the ping-pong rotation stops.
        Assert.Equal(3, f.pooler.dynamiteSpawns.Count);
        Assert.All(f.spawners, s => Assert.False(s.IsInteractable));
        Assert.Equal(-35f, f.spawners[1].GetComponent<PlaceObjectInScreenSpace>().GetYPosition(), 1);
        Assert.Equal(50f, f.controller.explosionButton.GetXPosition(), 1);
        Assert.False(Object.FindObjectOfType<PingPongRotationInRandomTime>().animate);

        Tap(At(f.plunger));
        Host.Run(1f);
        Assert.Equal(DestroyerSceneController.DestroyerState.exploding, f.controller.destroyerState);
        // The explosion gives the piece bodies gravity and makes them solid.
        Assert.True(f.platforms.rbds.All(r => r.useGravity) && f.platforms.bcrs.All(b => !b.isTrigger));
        Host.Run(1f);
        Assert.Empty(f.pooler.dynamiteSpawns);
        Assert.Empty(Object.FindObjectsOfType<DynamiteSpawned>());
        // All three pooled fireworks are gone, and each has left one explosion clone behind.
        Assert.Equal(3, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Explosion(Clone)"));
        Assert.NotEqual(Vector3.zero, f.platforms.rbds[0].velocity);
        BackOnTheRoad();
        Assert.Equal("ended=Finished", Logged("minigame_fireworks").Split(',')[1]);
    }

    [Fact]
    public void Off_the_structure_a_firework_falls_away_and_back_on_its_spawner_it_places_itself() {
        var f = Enter();
        // the screen edges a falling firework is checked against, as the scene before left them for this view
        EvraLio.Functions.CCScreenInfo.Calculate();
        // The drop point lies left of and below the ramp, which spans x -2 to 2. The firework
        // counts as placed but falls on the Carl sorting layer and is not pooled.
        Drag(At(f.spawners[0]), new Vector3(-2.5f, -4.6f, 0f));
        var fallen = Object.FindObjectOfType<DynamiteSpawned>();
        Assert.True(fallen.dynamitePlaced && !fallen.IsInteractable);
        Assert.Equal("Carl", fallen.GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.Empty(f.pooler.dynamiteSpawns);

        Tap(At(f.spawners[1]));
        var placed = Object.FindObjectsOfType<DynamiteSpawned>().Single(d => d != fallen);
        // A tap on the spawner places a firework and disables its collider for about a second.
        Assert.False(f.spawners[1].GetComponent<Collider2D>().enabled);
        Host.Run(1f);
        Assert.True(f.spawners[1].GetComponent<Collider2D>().enabled);
        // Waits up to 4 s for the fallen firework to be destroyed. Only the placed one is left in
        // the pool, under the pooler's transform.
        Scenes.RunUntil(() => fallen == null, 4f);
        Assert.Equal(new[] { placed }, f.pooler.dynamiteSpawns);
        Assert.True(placed.IsInteractable);
        Assert.Same(f.pooler.transform, placed.transform.parent);
    }

    [Fact]
    public void The_plunger_before_the_maximum_sends_the_spawners_away_and_still_ends_the_level() {
        var f = Enter();
        Drag(At(f.spawners[0]), Ramp);
        Drag(At(f.spawners[1]), Ramp + Vector3.right);
        Host.Run(0.5f);
        Assert.Equal(DestroyerSceneController.DestroyerState.placingDynamite, f.controller.destroyerState);

        Tap(At(f.plunger));
        // Pressing the plunger with two of three placed moves both spawners to the Carl sorting
        // layer.
        Assert.All(f.spawners, s => Assert.Equal("Carl", s.GetComponent<SpriteRenderer>().sortingLayerName));
        Host.Run(2f);
        var place = f.spawners[1].GetComponent<PlaceObjectInScreenSpace>();
        // Spawner 1 moves from 85, 20 to 105, 135, and the level still ends with Finished.
        Assert.Equal(135f, place.GetYPosition(), 1);
        Assert.Equal(105f, place.GetXPosition(), 1);
        Assert.Equal(DestroyerSceneController.DestroyerState.exploding, f.controller.destroyerState);
        BackOnTheRoad();
        Assert.Empty(Object.FindObjectsOfType<DynamiteSpawned>());
        Assert.Equal("ended=Finished", Logged("minigame_fireworks").Split(',')[1]);
    }
}
