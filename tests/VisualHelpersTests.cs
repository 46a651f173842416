/*
 * Checks the small visual components inside a road scene built by Start, where each test's objects
 * go under one root that becomes active only after build returns. Most tests read back what the
 * components wrote: Block copies a renderer's property block for shader values, and other checks
 * read materials, sprite colours, transforms, line points, Spine slots and attachments, and SVG
 * fills. Timed effects are sampled partway through with Host.Run and again once they have ended.
 * The later tests cover pools, tween replacement, objects that remove themselves, and a truck horn
 * timed from when the truck comes on screen.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Spine;
using Spine.Unity;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VisualHelpersTests {
    // a road scene with its main camera at (0, 0, -10); build's objects are woken together
    static Camera Start(Action<GameObject> build) {
        Camera camera = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            var root = new GameObject("Scene");
            root.SetActive(false);
            camera = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
            build(root);
            root.SetActive(true);
        });
        return camera;
    }

    /// <summary>
    /// Creates a child carrying the given extra component types and adds T to it; the shader
    /// controllers are given their renderer this way, and the Bare controller, added with none,
    /// logs that no renderer was found.
    /// </summary>
    static T Add<T>(GameObject parent, string name, params Type[] with) where T : Component {
        return Program.Child(parent, name, with).AddComponent<T>();
    }

    /// <summary>
    /// Copies the renderer's current property block into a fresh one, so each call reads the values
    /// as they are at that moment.
    /// </summary>
    static MaterialPropertyBlock Block(Component c) {
        var block = new MaterialPropertyBlock();
        c.GetComponent<Renderer>().GetPropertyBlock(block);
        return block;
    }

    /// <summary>
    /// A 100 × 100 sprite with a centred pivot, used only as distinct sprite references.
    /// </summary>
    static Sprite NewSprite() { return Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.one * 0.5f); }

    [Fact]
    public void Shader_controllers_write_their_values_to_the_renderer_and_its_secondaries() {
        SetColorRendererController colored = null;
        WaveAlphaController wave = null;
        SpriteConeMaskController faded = null, cone = null;
        ShaderControllerBase bare = null;
        SpriteRenderer secondary = null;
        Start(root => {
            secondary = Add<SpriteRenderer>(root, "Secondary");
            colored = Add<SetColorRendererController>(root, "Colored", typeof(SpriteRenderer));
            colored.color = Color.red;
            colored.applyValuesOnStart = true;
            // The null entry sits beside a real secondary renderer, and the red colour still
            // reaches that secondary's block.
            colored.secondaryRenderers = new Renderer[] { secondary, null };
            // The wave controller's alpha is expected as _GlobalAlpha in its MeshRenderer's block.
            wave = Add<WaveAlphaController>(root, "Wave", typeof(MeshRenderer));
            wave.alpha = 0.3f;
            wave.applyValuesOnStart = true;
            faded = Add<SpriteConeMaskController>(root, "Faded", typeof(SpriteRenderer));
            // With usingDefaultMaterial set, alpha 0.4 shows up in the SpriteRenderer's colour
            // rather than as a block value.
            faded.usingDefaultMaterial = true;
            faded.alpha = 0.4f;
            faded.applyValuesOnStart = true;
            cone = Add<SpriteConeMaskController>(root, "Cone", typeof(SpriteRenderer));
            bare = Add<ShaderControllerBase>(root, "Bare");
        });
        Host.Step();

        Assert.Equal((Vector4)Color.red, Block(colored).GetVector("_Color"));
        Assert.Equal((Vector4)Color.red, Block(secondary).GetVector("_Color"));
        Assert.Equal(0.3f, Block(wave).GetFloat("_GlobalAlpha"));
        Assert.Equal(0.4f, faded.GetComponent<SpriteRenderer>().color.a);
        // Calling UpdateShader on a controller with no renderer logs an error that names its
        // object.
        bare.UpdateShader();
        Assert.Contains("ERROR! renderer not found for shader controller: Bare", Scenes.Log);

        // The cone never applied values on start; after AnimateAlpha toward 0 with 0.2 and 0 as
        // its other arguments, _Alpha lies between 0.1 and 0.9 at 0.1 s, is 0 by 0.25 s, and
        // _Center reads 0.5.
        cone.AnimateAlpha(0f, 0.2f, 0f);
        Host.Run(0.1f);
        Assert.InRange(Block(cone).GetFloat("_Alpha"), 0.1f, 0.9f);
        Host.Run(0.15f);
        Assert.Equal(0f, Block(cone).GetFloat("_Alpha"));
        Assert.Equal(0.5f, Block(cone).GetFloat("_Center"));
    }

    [Fact]
    public void Fill_castle_gradient_palette_and_wave_mesh_controllers_set_their_shader_values() {
        FillTextureShaderController fill = null;
        SandCastleShaderController castle = null;
        SpriteRenderer tower = null;
        SpriteGradient gradient = null;
        SwapColour swap = null;
        DeformationMeshController mesh = null;
        var texture = new Texture2D(4, 4);
        var palette = new[] { Color.red, Color.green, Color.blue, Color.black, Color.white };
        Start(root => {
            fill = Add<FillTextureShaderController>(root, "Fill", typeof(SpriteRenderer));
            fill.cutoff = 0.25f;
            tower = Add<SpriteRenderer>(root, "Tower");
            castle = Add<SandCastleShaderController>(root, "Castle", typeof(SpriteRenderer));
            // The castle's yCastleAmount of 0.5 is written as _YClip to both its own renderer and
            // the Tower secondary.
            castle.secondaryRenderers = new Renderer[] { tower };
            castle.yCastleAmount = 0.5f;
            gradient = Add<SpriteGradient>(root, "Gradient", typeof(SpriteRenderer));
            Program.Set(gradient, "startColor", Color.red);
            Program.Set(gradient, "endColor", Color.blue);
            gradient.alpha = 0.5f;
            swap = Add<SwapColour>(root, "Swap", typeof(SpriteRenderer));
            swap.palettes = new[] { new SwapColour.colorPalettes { colors = palette } };
            mesh = Add<DeformationMeshController>(root, "Water", typeof(MeshRenderer));
            mesh.texture = texture;
            // useCustomColor is written as _CustomColor 1 alongside the cyan _Color.
            mesh.useCustomColor = true;
            mesh.color = Color.cyan;
            mesh.Speed = 2f;
            mesh.Amplitude = 0.5f;
            mesh.bottomEffectPosition = Program.Child(mesh.gameObject, "Bottom").transform;
            mesh.bottomEffectPosition.localPosition = new Vector3(0f, -3f, 0f);
        });
        Host.Step();

        Assert.Equal(0.25f, Block(fill).GetFloat("_CutoffY"));
        // Changing cutoff after start is picked up within one step.
        fill.cutoff = 0.75f;
        Host.Step();
        Assert.Equal(0.75f, Block(fill).GetFloat("_CutoffY"));
        Assert.Equal(0.5f, Block(castle).GetFloat("_YClip"));
        Assert.Equal(0.5f, Block(tower).GetFloat("_YClip"));
        Assert.Equal(Color.red, Block(gradient).GetColor("_Color"));
        Assert.Equal(Color.blue, Block(gradient).GetColor("_EndColor"));
        Assert.Equal(0.5f, Block(gradient).GetFloat("_Alpha"));
        // The five palette colours land in _Color1 through _Color5, in order.
        Assert.Equal(palette, Enumerable.Range(1, 5).Select(i => Block(swap).GetColor("_Color" + i)));
        Assert.Same(texture, Block(mesh).GetTexture("_MainTex"));
        Assert.Equal(1f, Block(mesh).GetFloat("_CustomColor"));
        Assert.Equal(Color.cyan, Block(mesh).GetColor("_Color"));
        // _Frequency reads 0 because it was never set, and _StartPos comes from the Bottom child's
        // local y of -3.
        Assert.Equal(new[] { 2f, 0f, 0.5f, -3f }, new[] { "_Speed", "_Frequency", "_Amplitude", "_StartPos" }.Select(p => Block(mesh).GetFloat(p)));

        bool built = false;
        // Both animations run for 0.2; by 0.3 s the castle callback has run, the tower's _YClip is
        // 1 and the gradient's _Alpha is 1.
        castle.AnimateCastle(0.2f, 0f, () => built = true);
        gradient.TweenAlpha(1f, 0.2f);
        Host.Run(0.3f);
        Assert.True(built);
        Assert.Equal(1f, Block(tower).GetFloat("_YClip"));
        Assert.Equal(1f, Block(gradient).GetFloat("_Alpha"));
    }

    [Fact]
    public void Material_helpers_set_the_texture_offset_and_the_ground_colour() {
        var settings = ScriptableObject.CreateInstance<RoadworksSettingsScriptableObject>();
        settings.groundColor = Color.green;
        SetMaterialOffset scrolled = null;
        SpriteRenderer whitened = null, ground = null;
        MeshRenderer groundMesh = null;
        Transform strip = null;
        // The shared material starts red, so the check after one step can see
        // CorrectSpritesDefault turn its _Color white.
        var redMaterial = new Material(Shader.Find("Sprites/Default"));
        redMaterial.SetColor("_Color", Color.red);
        Start(root => {
            // The settings are registered before the root activates; their green groundColor is
            // expected on the ground sprite, on the ground mesh material and on every sprite under
            // Strip after 0.15 s.
            Host.RegisterAsset("RoadworksSettings", settings);
            Add<SaveParams>(root, "SaveParams");
            scrolled = Add<SetMaterialOffset>(root, "Belt", typeof(MeshRenderer));
            Program.Set(scrolled, "m_textureName", "_MainTex");
            whitened = Add<SpriteRenderer>(root, "Sprite");
            whitened.sharedMaterial = redMaterial;
            whitened.gameObject.AddComponent<CR.CorrectSpritesDefault>();
            ground = Add<SpriteRenderer>(root, "Ground");
            ground.gameObject.AddComponent<CR.SetGroundColor>().isSprite = true;
            groundMesh = Add<MeshRenderer>(root, "Ground Mesh");
            groundMesh.gameObject.AddComponent<CR.SetGroundColor>();
            strip = Program.Child(root, "Strip").transform;
            strip.gameObject.AddComponent<CR.SetChildColor>().isSprite = true;
            Add<SpriteRenderer>(strip.gameObject, "Left");
            Add<SpriteRenderer>(strip.gameObject, "Right");
        });
        Host.Step();
        Assert.Equal(Color.white, redMaterial.GetColor("_Color"));

        Host.Run(0.15f);
        Assert.Equal(Color.green, ground.color);
        Assert.Equal(Color.green, groundMesh.material.GetColor("_Color"));
        Assert.All(strip.GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(Color.green, r.color));

        // The material is fetched once; SetOffset and TweenXOffset change that same instance,
        // tweening x from 0.5 to 1 over 0.2 while y stays 0.25.
        var material = scrolled.GetComponent<Renderer>().material;
        scrolled.SetOffset(new Vector2(0.5f, 0.25f));
        Assert.Equal(new Vector2(0.5f, 0.25f), material.GetTextureOffset("_MainTex"));
        scrolled.TweenXOffset(1f, 0.2f, 0f);
        Host.Run(0.1f);
        Assert.InRange(material.GetTextureOffset("_MainTex").x, 0.55f, 0.95f);
        Host.Run(0.15f);
        Assert.Equal(new Vector2(1f, 0.25f), material.GetTextureOffset("_MainTex"));
    }

    [Fact]
    public void Spine_helpers_colour_slots_fill_the_material_and_link_a_mesh() {
        // The skeleton is built by hand: two slots, body and hat, a hat mesh in the default skin,
        // and an atlas with two regions, red covering UVs 0 to 0.5 and blue 0.5 to 1.
        var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        var skeletonData = data.GetSkeletonData(false);
        skeletonData.slots.Add(new SlotData(0, "body"));
        skeletonData.slots.Add(new SlotData(1, "hat"));
        var parentMesh = new MeshAttachment("hat") { RegionUVs = new[] { 0f, 0f, 1f, 1f } };
        skeletonData.defaultSkin.AddAttachment(1, "hat", parentMesh);
        var atlas = ScriptableObject.CreateInstance<AtlasAsset>();
        var red = new AtlasRegion { name = "red", u2 = 0.5f, v2 = 0.5f };
        var blue = new AtlasRegion { name = "blue", u = 0.5f, v = 0.5f, u2 = 1f, v2 = 1f };
        atlas.GetAtlas().regions.AddRange(new[] { red, blue });
        SkeletonAnimation character = null;
        Start(root => {
            character = Add<SkeletonAnimation>(root, "Character");
            character.skeletonDataAsset = data;
            // The tail entry names a slot this skeleton does not have; the body slot still turns
            // red.
            character.gameObject.AddComponent<SkeletonSlotColorFilling>().filledSlots = new[] {
                new SkeletonSlotColorFilling.SlotNameAndColor { slotName = "body", color = Color.red },
                new SkeletonSlotColorFilling.SlotNameAndColor { slotName = "tail", color = Color.blue } };
            var filled = character.gameObject.AddComponent<SpineSetFilledMaterialValues>();
            Program.Set(filled, "phase", 0.6f);
            Program.Set(filled, "color", Color.yellow);
            // The hat slot is expected to hold a new mesh named New Linked Mesh whose parent is
            // the hand-built mesh and whose UVs are the red region's; two seconds later it shows
            // the blue region instead.
            var linked = character.gameObject.AddComponent<LinkedMeshSample>();
            linked.slotName = linked.parentAttachment = "hat";
            linked.atlasAsset = atlas;
            linked.regionName = "red";
            linked.anotherRegionForFun = "blue";
        });
        Host.Step();

        var body = character.skeleton.FindSlot("body");
        Assert.Equal(new[] { 1f, 0f, 0f }, new[] { body.r, body.g, body.b });
        var hat = Assert.IsType<MeshAttachment>(character.skeleton.FindSlot("hat").Attachment);
        Assert.Equal("New Linked Mesh", hat.Name);
        Assert.Same(parentMesh, hat.ParentMesh);
        Assert.Same(red, hat.RendererObject);
        Assert.Equal(new[] { 0f, 0f, 0.5f, 0.5f }, hat.UVs);

        Host.Run(0.15f);
        var material = character.GetComponent<MeshRenderer>().material;
        Assert.Equal(Color.yellow, material.GetColor("_FillColor"));
        Assert.Equal(0.6f, material.GetFloat("_FillPhase"));
        Host.Run(2f);
        Assert.Same(blue, hat.RendererObject);
        Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, hat.UVs);
    }

    [Fact]
    public void SVG_helpers_substitute_colours_by_pair_and_by_palette_column() {
        // Both renderers share one shape with a red fill; the pair substitution turns red into
        // blue, and the palette swap, with no randomness and currentIndex 1, picks yellow, the
        // second substitute.
        Color32 red = new Color32(255, 0, 0, 255), green = new Color32(0, 255, 0, 255), blue = new Color32(0, 0, 255, 255), yellow = new Color32(255, 255, 0, 255);
        var asset = ScriptableObject.CreateInstance<SVGAsset>();
        asset.layers = new[] { new SVGLayer { name = "body", shapes = new[] { new SVGShape { fill = new SVGFill { color = red } } } } };
        SVGRenderer pair = null, palette = null;
        CR.SVGSwapColor swap = null;
        Start(root => {
            pair = Add<SVGRenderer>(root, "Pair");
            pair.vectorGraphics = asset;
            pair.gameObject.AddComponent<SVGColorSubstitution>().ColorsToChange = new[] { new SVGColorSubstitution.TwoColors { originalColor = red, newColor = blue } };
            palette = Add<SVGRenderer>(root, "Palette");
            palette.vectorGraphics = asset;
            swap = palette.gameObject.AddComponent<CR.SVGSwapColor>();
            swap.colorsToChange = new[] { new CR.SVGSwapColor.ColorsAndSubstitutes { originalColor = red, newColors = new[] { green, yellow } } };
            swap.useRandom = false;
            swap.currentIndex = 1;
        });
        Host.Step();
        // Reads the fill of the first shape in a renderer's first layer, where both substitutions
        // are checked.
        Color Fill(SVGRenderer r) => r.layers[0].shapes[0].fill.color;

        Assert.Equal((Color)blue, Fill(pair));
        Assert.Equal((Color)yellow, Fill(palette));
        // UpdateColors(0, true) moves the fill to green, the first substitute, over time rather
        // than at once, and it is exactly green by 0.95 s.
        swap.UpdateColors(0, true);
        Host.Run(0.25f);
        Assert.InRange(Fill(palette).g, 0.2f, 0.8f);
        Host.Run(0.7f);
        Assert.Equal((Color)green, Fill(palette));
    }

    [Fact]
    public void Followers_track_the_camera_or_their_target_and_go_with_it() {
        Skyfollow sky = null;
        Camera copy = null;
        Transform frame = null, target = null;
        FollowTarget label = null;
        FollowTheTarget arm = null;
        var camera = Start(root => {
            sky = Add<Skyfollow>(root, "Sky");
            // The sky keeps its own z of 20 and follows the camera's x and y plus its offset:
            // camera (5, 2) gives (5, 3, 20).
            sky.transform.position = new Vector3(0f, 0f, 20f);
            sky.offset = Vector3.up;
            copy = Add<Camera>(root, "UI Camera");
            // After the main camera's size changes to 10, the copy reads 10 and its Frame child is
            // scaled to 2.
            copy.gameObject.AddComponent<CopyMainCameraSize>();
            frame = Program.Child(copy.gameObject, "Frame").transform;
            target = Program.Child(root, "Target").transform;
            target.position = new Vector3(1f, 1f, 0f);
            // The label starts as a child of its own target; with noParent it is detached, and it
            // ends at (1, 8.5, 0), 7.5 above the target at (1, 1).
            label = Add<FollowTarget>(target.gameObject, "Label");
            label.target = target;
            label.noParent = true;
            arm = Add<FollowTheTarget>(root, "Arm");
            arm.target = target;
            // The arm is detached too and copies the target's position and 30 degree rotation;
            // destroying the target removes both followers within two steps.
            arm.rotateWithCar = true;
            arm.offset = Vector3.zero;
        });
        Host.Step();
        camera.transform.position = new Vector3(5f, 2f, -10f);
        camera.orthographicSize = 10f;
        target.rotation = Quaternion.Euler(0f, 0f, 30f);
        Host.Step();

        Assert.Equal(new Vector3(5f, 3f, 20f), sky.transform.position);
        Assert.Equal(10f, copy.orthographicSize);
        Assert.Equal(Vector3.one * 2f, frame.localScale);
        Assert.Null(label.transform.parent);
        Assert.Equal(new Vector3(1f, 8.5f, 0f), label.transform.position);
        Assert.Null(arm.transform.parent);
        Assert.Equal(target.position, arm.transform.position);
        Assert.Equal(target.rotation, arm.transform.rotation);

        UnityEngine.Object.Destroy(target.gameObject);
        Host.Step(2);
        Assert.True(label == null);
        Assert.True(arm == null);
    }

    [Fact]
    public void Line_helpers_join_their_points_and_take_their_sorting_layer() {
        Transform a = null, b = null;
        LineRenderer rope = null, cable = null, sortedLine = null;
        GameObject broken = null;
        TrailRenderer trail = null;
        Start(root => {
            a = Program.Child(root, "A").transform;
            a.position = new Vector3(1f, 2f, 0f);
            b = Program.Child(root, "B").transform;
            b.position = new Vector3(3f, 4f, 0f);
            // The rope's endpoints follow A after it moves to (1, 5); the Broken object, given no
            // points, is gone after the steps.
            var two = Add<LineRendererTwoPoints>(root, "Rope");
            two.point1 = a;
            two.point2 = b;
            rope = two.GetComponent<LineRenderer>();
            broken = Add<LineRendererTwoPoints>(root, "Broken").gameObject;
            // The cable's points take x and y from A and B but the z of 5 of the line object
            // itself.
            var placement = Add<LinePlacement>(root, "Cable", typeof(LineRenderer));
            placement.transform.position = new Vector3(0f, 0f, 5f);
            placement.linePoints = new[] { a, b };
            cable = placement.GetComponent<LineRenderer>();
            // On the object holding both renderers, only the TrailRenderer gets the Front layer
            // and order 3; the LineRenderer beside it keeps Default.
            var trailSorting = Add<AssignSortingLayer>(root, "Trail", typeof(TrailRenderer), typeof(LineRenderer));
            var lineSorting = Add<AssignSortingLayer>(root, "Line", typeof(LineRenderer));
            trailSorting.layerName = lineSorting.layerName = "Front";
            trailSorting.sortOrder = lineSorting.sortOrder = 3;
            trail = trailSorting.GetComponent<TrailRenderer>();
            sortedLine = lineSorting.GetComponent<LineRenderer>();
        });
        Host.Step();
        a.position = new Vector3(1f, 5f, 0f);
        Host.Step();

        Assert.Equal(new[] { a.position, b.position }, new[] { rope.GetPosition(0), rope.GetPosition(1) });
        Assert.True(broken == null);
        Assert.Equal(new[] { new Vector3(1f, 5f, 5f), new Vector3(3f, 4f, 5f) }, new[] { cable.GetPosition(0), cable.GetPosition(1) });
        Assert.Equal(("Front", 3), (trail.sortingLayerName, trail.sortingOrder));
        Assert.Equal("Default", trail.GetComponent<LineRenderer>().sortingLayerName);
        Assert.Equal(("Front", 3), (sortedLine.sortingLayerName, sortedLine.sortingOrder));
    }

    [Fact]
    public void Bump_beep_and_panel_tweens_run_and_stop() {
        UIBump bump = null;
        BeepScale beep = null;
        RectTransform panel = null;
        Start(root => {
            bump = Add<UIBump>(root, "Bump", typeof(RectTransform));
            bump.targetScale = Vector3.one * 1.2f;
            bump.bumpTime = 0.2f;
            beep = Add<BeepScale>(root, "Beep");
            beep.leanTime = 0.2f;
            beep.minScale = 0.5f;
            var tom = Add<CR.MoveTomPanelToPosition>(root, "Tom", typeof(RectTransform));
            tom.tweenTime = 0.2f;
            tom.delay = 0.1f;
            panel = (RectTransform)tom.transform;
            // The Tom panel starts at y 50, is at y -285 after the first step, is back at 50 by
            // 0.5 s, and has a z rotation above 0 and at most 4 degrees.
            panel.anchoredPosition = new Vector2(10f, 50f);
        });
        Host.Step();
        Assert.Equal(new Vector2(10f, -285f), panel.anchoredPosition);

        // The flags are set from outside; once stopped, the bump returns to scale one, while
        // CancelTween freezes the beep at the scale it had.
        bump.startTween = true;
        Host.Run(0.5f);
        Assert.InRange(bump.transform.localScale.x, 1.01f, 1.2f);
        Assert.InRange(beep.transform.localScale.x, 0.5f, 0.99f);
        Assert.Equal(new Vector2(10f, 50f), panel.anchoredPosition);
        Assert.InRange(panel.eulerAngles.z, 0.01f, 4f);

        bump.stopTween = true;
        beep.CancelTween();
        Host.Step();
        var beepScale = beep.transform.localScale;
        Host.Run(0.2f);
        Assert.Equal(Vector3.one, bump.transform.localScale);
        Assert.Equal(beepScale, beep.transform.localScale);
    }

    [Fact]
    public void A_tween_that_replaces_one_of_its_type_calls_back_only_when_it_ends() {
        GameObject go = null;
        Start(root => go = Program.Child(root, "Button"));
        // The second scale tween on the same object replaces the first: its callback has not run
        // after one step, runs once when its 0.5 duration ends, the final scale is its 3, and no
        // scale tween remains.
        EvraLio.Functions.CCTween.Launch(LeanTween.scale(go, Vector3.one * 2f, 1f));
        int calls = 0;
        EvraLio.Functions.CCTween.Launch(LeanTween.scale(go, Vector3.one * 3f, 0.5f), () => calls++);
        Host.Step();
        Assert.Equal(0, calls);

        Host.Run(0.6f);
        Assert.Equal(1, calls);
        Assert.Equal(Vector3.one * 3f, go.transform.localScale);
        Assert.False(EvraLio.Functions.CCTween.HasTweenOfType(go, TweenAction.SCALE));
    }

    [Fact]
    public void Short_lived_objects_remove_themselves() {
        Deleteaftertime smoke = null;
        DeleteParticles far = null, near = null;
        GameObject editorOnly = null;
        Start(root => {
            smoke = Add<Deleteaftertime>(root, "Smoke");
            smoke.timer = 0.3f;
            far = Add<DeleteParticles>(root, "Far");
            near = Add<DeleteParticles>(root, "Near");
            editorOnly = Program.Child(root, "Editor Only");
            editorOnly.AddComponent<CR.DestroyOnAwake>();
        });
        // DestroyOnAwake removes its object by the first step.
        Host.Step();
        Assert.True(editorOnly == null);

        // The remover moved to y 126 is destroyed while the one at y -124 remains.
        far.transform.position = new Vector3(0f, 126f, 0f);
        near.transform.position = new Vector3(0f, -124f, 0f);
        Host.Step();
        Assert.True(far == null);
        Assert.True(near != null);
        // Smoke with a 0.3 timer is still there at 0.2 s and gone by 0.3 s.
        Host.Run(0.2f);
        Assert.True(smoke != null);
        Host.Run(0.1f);
        Assert.True(smoke == null);
    }

    [Fact]
    public void The_renderer_masker_hides_a_renderer_either_way_and_leaves_an_object_with_nothing_to_mask() {
        DebugRendererMasker sprite = null, canvasless = null, empty = null;
        Start(root => {
            // Whether isCanvas is set false or left as it starts, MaskRenderer(true) disables the
            // sprite renderer and MaskRenderer(false) enables it again; the object with no
            // renderer is destroyed by the first step.
            sprite = Add<DebugRendererMasker>(root, "Sprite", typeof(SpriteRenderer));
            sprite.isCanvas = false;
            canvasless = Add<DebugRendererMasker>(root, "Canvasless", typeof(SpriteRenderer));
            empty = Add<DebugRendererMasker>(root, "Empty");
        });
        Host.Step();
        Assert.True(empty == null);

        sprite.MaskRenderer(true);
        canvasless.MaskRenderer(true);
        Assert.False(sprite.GetComponent<Renderer>().enabled);
        Assert.False(canvasless.GetComponent<Renderer>().enabled);
        canvasless.MaskRenderer(false);
        Assert.True(canvasless.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void Random_helpers_pick_from_their_lists_and_take_turns() {
        Sprite a = NewSprite(), b = NewSprite();
        SpriteRenderer tint = null, pick = null, none = null;
        SpriteRenderer[] inTurn = new SpriteRenderer[3];
        Transform sign = null;
        // currentIndex is static and is reset so the three cones take a, b, a in the order they
        // are created.
        SpriteChoiceOnStart.currentIndex = 0;
        Start(root => {
            var tinted = Add<RandomSpriteColor>(root, "Tint");
            tinted.colors = new[] { Color.red, Color.blue };
            tint = tinted.GetComponent<SpriteRenderer>();
            var picked = Add<RandomSpriteOnStart>(root, "Pick");
            picked.sprites = new[] { a, b };
            pick = picked.GetComponent<SpriteRenderer>();
            // With no sprite list, the None helper keeps the sprite b set on it.
            none = Add<RandomSpriteOnStart>(root, "None").GetComponent<SpriteRenderer>();
            none.sprite = b;
            for (int i = 0; i < 3; i++) {
                var cone = Add<SpriteChoiceOnStart>(root, "Cone " + i);
                cone.sprites = new[] { a, b };
                inTurn[i] = cone.GetComponent<SpriteRenderer>();
            }
            var wobble = Add<PingPongRotationInRandomTime>(root, "Sign");
            // After 0.3 s, past the 0.1 to 0.2 timer range, the sign has a Z rotation tween
            // running and a z angle between 0.01 and 15.
            wobble.randomTimerMoveRange = new Vector2(0.1f, 0.2f);
            sign = wobble.transform;
        });
        Host.Step();

        Assert.Contains(tint.color, new[] { Color.red, Color.blue });
        Assert.Contains(pick.sprite, new[] { a, b });
        Assert.Same(b, none.sprite);
        Assert.Equal(new[] { a, b, a }, inTurn.Select(r => r.sprite));
        Host.Run(0.3f);
        Assert.True(ELLEDEX.Tween.HasTweenOfType(sign.gameObject, TweenAction.ROTATE_Z));
        Assert.InRange(sign.localEulerAngles.z, 0.01f, 15f);
    }

    [Fact]
    public void Pools_hand_out_free_copies_take_them_back_and_grow_when_empty() {
        var prefab = Host.Asset(() => new GameObject("Bit", typeof(SpriteRenderer)));
        Scenes.Start(CCScenesManager.SceneName_Road);
        var parent = new GameObject("Pool").transform;
        // The pool starts with two inactive children; Create hands out the first free one
        // activated and adds a child when none is free, reaching three. A removed object is
        // deactivated and handed out again, and a destroyed one is replaced by a fresh active
        // object while the child count stays three.
        var pool = new PoolingSystem(prefab, 2, "Bit", parent);
        Assert.Equal(2, parent.childCount);
        Assert.All(parent.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

        var first = pool.Create();
        Assert.Same(parent.GetChild(0).gameObject, first);
        Assert.True(first.activeSelf);
        var second = pool.Create();
        pool.Create();
        Assert.Equal(3, parent.childCount);
        pool.Remove(first);
        Assert.False(first.activeSelf);
        Assert.Same(first, pool.Create());
        UnityEngine.Object.Destroy(second);
        Host.Step();
        var fresh = pool.Create();
        Assert.True(fresh != null && fresh.activeSelf);
        Assert.Equal(3, parent.childCount);

        // After a step the populator has made three inactive root objects named Bit(Clone);
        // InstantiateObject activates one at the given point with z 0, and releasing an object
        // from the other pool logs the line checked below.
        var bubbles = new GameObject("Bubbles").AddComponent<PoolerPopulateObject>();
        bubbles.prefab = prefab;
        bubbles.numberToPopulate = 3;
        Host.Step();
        var pooled = SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == "Bit(Clone)").ToArray();
        Assert.Equal(3, pooled.Length);
        Assert.All(pooled, g => Assert.False(g.activeSelf));
        bubbles.InstantiateObject(new Vector2(2f, 3f));
        var bubble = Assert.Single(pooled, g => g.activeSelf);
        Assert.Equal(new Vector3(2f, 3f, 0f), bubble.transform.position);
        bubbles.ReleaseObject(bubble);
        Assert.False(bubble.activeSelf);
        bubbles.ReleaseObject(first);
        Assert.Contains("Not foung bubble", Scenes.Log);
    }

    [Fact]
    public void A_roadworks_car_becomes_the_player_car_and_a_truck_sounds_a_second_after_it_comes_on_screen() {
        // The PNJ is created without running any constructor and given only a sound name and
        // hasCache, then used as entry 0 of the manager's list.
        var truck = (PNJ)RuntimeHelpers.GetUninitializedObject(typeof(PNJ));
        truck.onEnterScreenSound = "truck_horn";
        truck.hasCache = true;
        WheelJointCarMovement car = null;
        Transform truckBody = null;
        Start(root => {
            Host.RegisterAsset("truck_horn", AudioClip.Create("truck_horn", 44100, 1, 44100, false));
            Add<SaveParams>(root, "SaveParams");
            Add<PNJManager>(root, "PNJManager").pnjs = new[] { truck };
            car = Add<WheelJointCarMovement>(root, "Car", typeof(Rigidbody2D));
            car.gameObject.AddComponent<CR.SetAsPlayerCarCR>();
            truckBody = Add<CR.PNJSoundController>(root, "Truck", typeof(BoxCollider2D)).transform;
            truckBody.position = new Vector3(20f, 0f, 0f);
        });
        PNJManager.Instance.pnjID = 0;
        // After 1.2 s the car is SaveParams' selected car and the truck at x 20 is silent; moved
        // to the origin, it is still silent after 0.9 s and playing after 1.1 s, so the horn
        // follows its coming on screen by about a second.
        Host.Run(1.2f);
        Assert.Same(car, SaveParams.Instance.selectedCar);
        Func<bool> horn = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "truck_horn");
        Assert.False(horn());

        truckBody.position = Vector3.zero;
        Host.Run(0.9f);
        Assert.False(horn());
        Host.Run(0.2f);
        Assert.True(horn());
    }
}
