/*
 * Tests the debug helpers in the road scene. It covers the frame rate and texture memory readouts,
 * the system info text and the removal of editor-only objects. It also covers logging and
 * resetting the 2D layer collision matrix, touch handling on a test interactable, and loading a
 * downloaded image into a sprite and a UI image. Each test builds its objects inside a scene start
 * callback, then advances frames through Host and checks component fields and the shared
 * Scenes.Log.
 */
using System;
using System.IO;
using System.Linq;
using EvraLio.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugToolsTests {
    /// <summary>
    /// Creates a child called name under parent, carrying the extra component types in with, then
    /// adds T to that child and returns the new component.
    /// </summary>
    static T Add<T>(GameObject parent, string name, params Type[] with) where T : Component {
        return Program.Child(parent, name, with).AddComponent<T>();
    }

    // a road scene whose objects are woken together
    static void Start(Action<GameObject> build) {
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var root = new GameObject("Debug");
            // The root stays inactive while build adds components and sets their fields, so no
            // component wakes up before its fields are filled in; activating the root then wakes
            // them all together.
            root.SetActive(false);
            build(root);
            root.SetActive(true);
        });
    }

    [Fact]
    public void Frame_memory_and_system_tools_report_at_run_time_and_build_only_objects_go() {
        var shown = Host.Asset(() => new Texture2D(4, 4));
        shown.name = "Road";
        // Two textures are registered, but the memory tool is expected to count one (textureCount
        // 1): the named one with default hideFlags, not the HideAndDontSave one.
        var hidden = Host.Asset(() => new Texture2D(4, 4));
        hidden.hideFlags = HideFlags.HideAndDontSave;
        FPSDisplay fps = null;
        TrueTextureMemoryUsed memory = null;
        Text info = null;
        GameObject editorOnly = null;
        Start(root => {
            Host.RegisterAsset("Textures/Road", shown);
            Host.RegisterAsset("Textures/Hidden", hidden);
            fps = Add<FPSDisplay>(root, "FPS");
            // Set while the root is still inactive, so the component wakes up with 10 already in
            // place.
            Add<GCEveryNFrames>(root, "GC").frameRate = 10;
            memory = Add<TrueTextureMemoryUsed>(root, "Memory");
            var system = Add<LogSystemInfo>(root, "System Info");
            info = system.SystemInfoText = Add<Text>(root, "Text");
            editorOnly = Program.Child(root, "Gizmos");
            editorOnly.AddComponent<DestroyIfGameBuilded>();
        });
        Host.Step();
        // Unity's overloaded == returns true for a destroyed object, so this checks that the
        // Gizmos object was destroyed within one step.
        Assert.True(editorOnly == null);
        Assert.StartsWith(SystemInfo.deviceModel + " // Graph. Memory: ", info.text);
        Assert.EndsWith("Sup. Def. RenderTexture: True // ", info.text);

        memory.calculate = memory.collectGC = true;
        Host.Run(1f);
        // Over one second of run time the expected rate is about 60 frames per second, which is
        // 1000 / 60 ≈ 16.7 ms per frame.
        Assert.InRange(fps.fps, 59f, 61f);
        Assert.InRange(fps.msec, 16.5f, 17f);
        // Exactly six log lines are expected to parse as positive whole numbers.
        Assert.Equal(6, Scenes.Log.Count(line => long.TryParse(line, out long bytes) && bytes > 0));
        Assert.Equal(1, memory.textureCount);
        Assert.Contains("Texture: Road : hideFlags: None: Memory: 0", Scenes.Log);
        Assert.Single(Scenes.Log, line => line.StartsWith("Memory Collected: "));
        // The calculate and collectGC switches are expected to clear themselves after one pass, so
        // each switch acts once for each time it is turned on.
        Assert.False(memory.calculate || memory.collectGC);
        NotImplementedLogs.Log("wire the parents' sounds");
        // NotImplementedLogs writes the message with a "[NotImplemented] " prefix, and it is the
        // last line in the log.
        Assert.Equal("[NotImplemented] wire the parents' sounds", Scenes.Log.Last());
    }

    [Fact]
    public void The_collision_matrix_tool_logs_and_resets_the_layer_masks() {
        SaveLayerCollisionMatrix matrix = null;
        Start(root => matrix = Add<SaveLayerCollisionMatrix>(root, "Matrix"));
        // Turns off collisions between layers 4 and 5, so bit 5 is cleared from layer 4's mask.
        Physics2D.IgnoreLayerCollision(4, 5);
        matrix.log = true;
        Host.Step();
        // Layer 4 is Unity's built-in Water layer. With only bit 5 cleared, its mask is ~(1 << 5)
        // = -33.
        Assert.Contains("Layer Water mask = " + ~(1 << 5), Scenes.Log);
        // The logger writes one line for each of Unity's 32 layers.
        Assert.Equal(32, Scenes.Log.Count(line => line.StartsWith("Layer ")));

        matrix.resetCollisionMatrix = true;
        Host.Step();
        Assert.False(matrix.resetCollisionMatrix);
        // After the reset, -1 (all 32 bits set) means layers 4 and 5 collide with every layer
        // again.
        Assert.Equal(-1, Physics2D.GetLayerCollisionMask(4));
        Assert.Equal(-1, Physics2D.GetLayerCollisionMask(5));
    }

    [Fact]
    public void The_test_interactable_ignores_a_touch_once_it_is_no_longer_interactable() {
        TestIInteractable box = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var camera = Scenes.Tag(new GameObject("Main Camera"), "MainCamera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
            new GameObject("TouchManager").AddComponent<TouchManager>();
            box = new GameObject("Box", typeof(BoxCollider2D)).AddComponent<TestIInteractable>();
        });
        Host.Step();
        Host.Touch(0, new Vector2(1024f, 768f));
        Host.Step();
        // The first touch lands on the box while it is still interactable and logs Touch Began.
        Assert.Contains("Touch Began", Scenes.Log);

        box.IsInteractable = false;
        Host.Touch(0, new Vector2(1177.6f, 768f));
        Host.Run(0.1f);
        // The touch moves while the box is not interactable, so the box stays at the origin.
        Assert.Equal(Vector3.zero, box.transform.position);
        Assert.Contains("not interactable on touch update", Scenes.Log);
        Host.Release(0);
        Host.Step();
        Assert.Contains("not interactable on touch ended", Scenes.Log);
        // Because interactability was turned off mid-touch, the release is logged as not
        // interactable and Touch Ended is never written.
        Assert.DoesNotContain("Touch Ended", Scenes.Log);
    }

    [Fact]
    public void The_texture_test_puts_a_downloaded_image_on_its_sprite_and_its_image() {
        // the header of a 4 x 2 PNG: all the stand-in reads of an image is its size
        var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 4, 0, 0, 0, 2, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
        // Adding the process id to the name keeps test processes running at the same time from
        // sharing a file.
        string file = Path.Combine(Path.GetTempPath(), "retrieve-texture-" + Environment.ProcessId + ".png");
        File.WriteAllBytes(file, png);
        RetrieveTextureTest retriever = null;
        Start(root => {
            retriever = Add<RetrieveTextureTest>(root, "Poster", typeof(SpriteRenderer));
            retriever.UIImage = Add<Image>(root, "Poster Image");
        });
        bool found = false;
        retriever.AfterInfoFound += () => found = true;
        retriever.AssignTexture(new Uri(file).AbsoluteUri);
        // The download runs while frames are stepped. The loop polls for up to 300 steps, sleeping
        // 5 ms between them, until AfterInfoFound is raised.
        for (int i = 0; i < 300 && !found; i++) {
            Host.Step();
            System.Threading.Thread.Sleep(5);
        }
        // The file is deleted before the asserts, so a failing assert cannot leave it behind.
        File.Delete(file);

        Assert.True(found);
        // The texture takes its 4 x 2 size from the image header, and the sprite rect covers the
        // whole texture.
        Assert.Equal((4, 2), (retriever.texture.width, retriever.texture.height));
        Assert.Same(retriever.sprite, retriever.GetComponent<SpriteRenderer>().sprite);
        Assert.Same(retriever.sprite, retriever.UIImage.sprite);
        Assert.Equal(new Rect(0, 0, 4, 2), retriever.sprite.rect);
    }
}
