/*
 * Builds the screen-adaptation components into a garage scene under a chosen screen size, dpi and
 * platform, then checks the camera sizes, positions, sprite scales, collider, canvases and panel
 * they produce. The constructor fields capture the real screen and platform, and Dispose puts them
 * back; xUnit makes a new instance for each test and disposes it afterwards. Two smaller tests
 * cover the EventSystem holder and BasicGridLayout.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ScreenAdaptationTests : IDisposable {
    readonly int width = Screen.width, height = Screen.height;
    readonly float dpi = Screen.dpi;
    readonly RuntimePlatform platform = Application.platform;

    public void Dispose() {
        Host.SetScreen(width, height, dpi);
        Application.platform = platform;
    }

    /// <summary>
    /// Sprite.Create uses 100 pixels per unit by default, so a 100-pixel sprite is one world unit
    /// wide before scaling.
    /// </summary>
    static Sprite Sprite(int pixelWidth, int pixelHeight) {
        return UnityEngine.Sprite.Create(new Texture2D(pixelWidth, pixelHeight), new Rect(0, 0, pixelWidth, pixelHeight), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// This creates a child, gives it a SpriteRenderer when a sprite is passed, and adds T last.
    /// </summary>
    static T Add<T>(GameObject parent, string name, Sprite sprite = null) where T : Component {
        var go = Program.Child(parent, name);
        if (sprite != null) go.AddComponent<SpriteRenderer>().sprite = sprite;
        return go.AddComponent<T>();
    }

    // ratio: 0 under 1.55 (4:3), 1 for 16:9, 2 for 2:1; a diagonal over 6.5 inches is a tablet
    [Theory]
    [InlineData(2048, 1536, 264f, 0, true, RuntimePlatform.IPhonePlayer)]
    [InlineData(1920, 1080, 440f, 1, false, RuntimePlatform.Android)]
    [InlineData(2160, 1080, 400f, 2, false, RuntimePlatform.Android)]
    public void Cameras_objects_and_canvases_follow_the_screen_ratio_and_the_device(int screenWidth, int screenHeight, float screenDpi, int ratio, bool tablet, RuntimePlatform os) {
        // Worked numbers for the three rows. 2048x1536 is a ratio of 1.333 with a diagonal of 2560
        // px / 264 dpi = 9.7 in, which makes a tablet. 1920x1080 is 1.778 with 2203 / 440 = 5.0
        // in. 2160x1080 is 2.0 with 2415 / 400 = 6.0 in.
        Host.SetScreen(screenWidth, screenHeight, screenDpi);
        Application.platform = os;
        Camera main = null, grue = null, lerped = null;
        PlaceObjectInScreenSpace placer = null;
        ScaleObjectInScreenSpace scaler = null;
        FillScreenspace background = null;
        Transform ratioScaled = null, deviceScaled = null, carScaled = null;
        BoxCollider2D collider = null;
        GameObject iosOnly = null, canvas = null;
        RectTransform panel = null;
        Scenes.Start(CCScenesManager.SceneName_Garage, scene => {
            var root = new GameObject("Scene");
            // The root stays inactive until every field is set, so the components wake up only
            // once it is activated.
            root.SetActive(false);
            var cameraSetter = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<SetCameraSizeAndPositionDependingOnDevicePhysicalSize>();
            Add<SaveParams>(root, "SaveParams").carID = 3;
            grue = Add<ChangeCameraSizeOnRatio>(root, "Grue Camera").GetComponent<Camera>();
            var lerp = Add<SetCameraSizeDependingOnScreenRatio>(root, "Lerp Camera");
            // The expected sizes fit a straight line through the ratio: 12 at 1.333, 10 at 1.778
            // and 9 at 2.0, which continues past the big-ratio value.
            lerp.lerpBetweenRatios = true;
            lerp.ortographicSizeSmallRatio = 12f;
            lerp.ortographicSizeBigRatio = 10f;
            lerped = lerp.GetComponent<Camera>();
            placer = Add<PlaceObjectInScreenSpace>(root, "Placer");
            // The expected viewport x is xPosition / 100: 0.75 at 4:3 and 1 otherwise. y is 1 in
            // every case.
            placer.xPosition = 100f;
            placer.xPositionSmallRatio = 75f;
            placer.yPosition = placer.yPositionSmallRatio = 100f;
            // The scaler's width is expected to be 25% of the visible world width at 4:3 and 50%
            // otherwise, with y following x.
            scaler = Add<ScaleObjectInScreenSpace>(root, "Scaler", Sprite(100, 100));
            scaler.scaleX = true;
            scaler.xProportion = 50f;
            scaler.smallRatioXProportion = 25f;
            // The 200x100 background is stretched to the full screen width. Because
            // scaleHeightSmallRatio is off, at 4:3 its height stays half its width. For example, a
            // tablet at size 6 gives a width of 2*6*1.333 = 16 and a height of 8.
            background = Add<FillScreenspace>(root, "Background", Sprite(200, 100));
            background.xPosInPorcentage = background.yPosInPorcentage = 50f;
            background.useDifferentsDependingOnRatio = true;
            background.scaleHeightSmallRatio = false;
            var byRatio = Add<ScaleObjectDependingOnRatio>(root, "Ratio Scaled");
            byRatio.scaleInSmallRatio = 0.5f;
            ratioScaled = byRatio.transform;
            var byDevice = Add<ScaleTransformDependingOnDevicePhysicSize>(root, "Device Scaled");
            byDevice.tabletScale = 2f;
            deviceScaled = byDevice.transform;
            // This component is expected to set the 0.8 scale at 4:3 and then remove itself.
            var car = Add<CR.SetScaleAccordingToScreenRatio>(root, "Car Scaled");
            car.smallRatioScale = Vector3.one * 0.8f;
            carScaled = car.transform;
            var colliderSetter = Add<SetColliderSizeDependingOnRatio>(root, "Collider");
            colliderSetter.smallRatioSize = new Vector2(1f, 1f);
            colliderSetter.bigRatioSize = new Vector2(2f, 1f);
            collider = colliderSetter.GetComponent<BoxCollider2D>();
            iosOnly = Add<SetActiveIfOSDevice>(root, "iOS Only").gameObject;
            main = cameraSetter.GetComponent<Camera>();
            cameraSetter.smartphoneSize = 5f;
            cameraSetter.tabletSize = 6f;
            cameraSetter.smartphonePosition = new Vector3(0f, 0f, -10f);
            cameraSetter.tabletPosition = new Vector3(3f, 1f, -10f);
            // The placer and scaler are listed on the camera setter, and the checks below measure
            // them against the main camera's final size and position.
            cameraSetter.placers = new[] { placer };
            cameraSetter.scalers = new[] { scaler };

            canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.SetActive(false);
            canvas.AddComponent<CanvasScaler>();
            var switcher = canvas.AddComponent<SwitchCanvasesDependingOnDevicePhysicSize>();
            switcher.smartphoneCanvas = (RectTransform)Program.Child(canvas, "Phone", typeof(RectTransform)).transform;
            switcher.tabletCanvas = (RectTransform)Program.Child(canvas, "Tablet", typeof(RectTransform)).transform;
            // On a tablet, matchWidthOrHeight becomes this value, 1; on a phone it is 0.
            switcher.tabletScalerWidthHeight = 1f;
            var sizer = Program.Child(canvas, "Panel", typeof(RectTransform)).AddComponent<SetRectTransformSizeDependingOnScreenRatio>();
            // Program.Set writes the named non-public fields. The panel width is 100, 200 or 300
            // by ratio, and only the 2:1 row counts as the iPhone X ratio and also moves the panel
            // down by 20.
            Program.Set(sizer, "m_smallRatioSize", new Vector2(100f, 50f));
            Program.Set(sizer, "m_bigRatioSize", new Vector2(200f, 50f));
            Program.Set(sizer, "m_iphoneXRatioSize", new Vector2(300f, 50f));
            Program.Set(sizer, "m_iphoneXRatioPosition", new Vector2(0f, -20f));
            panel = (RectTransform)sizer.transform;
            root.SetActive(true);
            canvas.SetActive(true);
        });
        // Seven frames let every component finish its setup.
        Host.Step(7);

        Assert.Equal(tablet ? 6f : 5f, main.orthographicSize);
        Assert.Equal(tablet ? new Vector3(3f, 1f, -10f) : new Vector3(0f, 0f, -10f), main.transform.position);
        Assert.Equal(new[] { 9f, 7.7f, 7.7f }[ratio], grue.orthographicSize);
        Assert.Equal(new[] { 12f, 10f, 9f }[ratio], lerped.orthographicSize, 3);
        var placed = main.WorldToViewportPoint(placer.transform.position);
        Assert.Equal(new[] { 0.75f, 1f, 1f }[ratio], placed.x, 4);
        Assert.Equal(1f, placed.y, 4);
        // This is the visible world width. For example, a phone at 16:9 gives 2*5*1.778 = 17.78.
        float screenWorldWidth = 2f * main.orthographicSize * main.aspect;
        Assert.Equal(new[] { 0.25f, 0.5f, 0.5f }[ratio], scaler.transform.localScale.x / screenWorldWidth, 4);
        Assert.Equal(scaler.transform.localScale.x, scaler.transform.localScale.y);
        Assert.Equal((Vector2)main.transform.position, (Vector2)background.transform.position);
        Assert.Equal(screenWorldWidth, background.GetComponent<SpriteRenderer>().bounds.size.x, 4);
        Assert.Equal(ratio == 0 ? screenWorldWidth / 2f : 2f * main.orthographicSize, background.GetComponent<SpriteRenderer>().bounds.size.y, 4);
        Assert.Equal(Vector3.one * (ratio == 0 ? 0.5f : 1f), ratioScaled.localScale);
        Assert.Equal(Vector3.one * (tablet ? 2f : 1f), deviceScaled.localScale);
        Assert.Equal(Vector3.one * (ratio == 0 ? 0.8f : 1f), carScaled.localScale);
        Assert.Null(carScaled.GetComponent<CR.SetScaleAccordingToScreenRatio>());
        Assert.Equal(ratio == 0 ? 1f : 2f, collider.size.x);
        Assert.Equal(os == RuntimePlatform.IPhonePlayer, iosOnly.activeSelf);
        Assert.Equal(tablet ? 1f : 0f, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
        Assert.Equal(tablet, canvas.transform.Find("Tablet").gameObject.activeSelf);
        Assert.Equal(!tablet, canvas.transform.Find("Phone").gameObject.activeSelf);
        Assert.Equal(new[] { 100f, 200f, 300f }[ratio], panel.sizeDelta.x);
        Assert.Equal(ratio == 2 ? -20f : 0f, panel.anchoredPosition.y);
    }

    static GameObject EventSystemHolder() {
        var holder = new GameObject("UI");
        // The holder is kept inactive until its EventSystem child exists, so
        // ActivateEventSystemIfNone finds the child when it wakes.
        holder.SetActive(false);
        holder.AddComponent<ActivateEventSystemIfNone>();
        Program.Child(holder, "EventSystem", typeof(EventSystem));
        holder.SetActive(true);
        return holder;
    }

    [Fact]
    public void Only_the_first_loaded_scene_turns_its_event_system_on() {
        GameObject first = null, second = null;
        Scenes.Start(CCScenesManager.SceneName_Garage, scene => first = EventSystemHolder());
        Host.OnSceneLoad(CCScenesManager.SceneName_Pizza, scene => second = EventSystemHolder());
        Host.Step();
        Assert.True(first.transform.GetChild(0).gameObject.activeSelf);

        SceneManager.LoadScene(CCScenesManager.SceneName_Pizza, LoadSceneMode.Additive);
        Host.Step(2);
        // Unity's == reports a destroyed object as null, so this checks that the second scene's
        // holder was removed and only the first EventSystem stays on.
        Assert.True(second == null);
        Assert.True(first.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void The_grid_lines_its_children_up_from_the_padding_and_centres_the_other_axis() {
        Scenes.Start(CCScenesManager.SceneName_Garage);
        var grid = new GameObject("Grid", typeof(RectTransform)).AddComponent<BasicGridLayout>();
        ((RectTransform)grid.transform).anchoredPosition = new Vector2(40f, 30f);
        // Cells step by cell size plus spacing: 110 along x when horizontal and 90 down y when
        // vertical.
        grid.cellSize = new Vector2(100f, 80f);
        grid.spacing = new Vector2(10f, 10f);
        for (int i = 0; i < 3; i++) Program.Child(grid.gameObject, "Game " + i, typeof(RectTransform));
        RectTransform Cell(int i) => (RectTransform)grid.transform.GetChild(i);

        grid.PlaceChildElements(false);
        // Laying out horizontally keeps the grid's x of 40 and resets its y to 0.
        Assert.Equal(new Vector2(40f, 0f), ((RectTransform)grid.transform).anchoredPosition);
        Assert.Equal(new[] { 65f, 175f, 285f }, new[] { Cell(0).anchoredPosition.x, Cell(1).anchoredPosition.x, Cell(2).anchoredPosition.x });
        Assert.Equal(grid.cellSize, Cell(2).sizeDelta);

        grid.vertical = true;
        grid.PlaceChildElements(false);
        // The vertical layout then resets x as well.
        Assert.Equal(Vector2.zero, ((RectTransform)grid.transform).anchoredPosition);
        Assert.Equal(new[] { -55f, -145f, -235f }, new[] { Cell(0).anchoredPosition.y, Cell(1).anchoredPosition.y, Cell(2).anchoredPosition.y });
    }
}
