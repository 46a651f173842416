/*
 * Exercises the title screen's parental gate. A button opens a calculator showing a sum or
 * difference, the right two digits run the good-answer action, and colliders behind open panels
 * may be blocked. Title boots through Scenes.Start and registers a builder for the title scene
 * that creates the camera, calculator, parents' panel, gate button and garage door under an
 * inactive root. It then runs seven seconds so the boot reaches that scene. Tap presses and
 * releases a touch with a step after each, and Type feeds digits straight to the calculator
 * without its number buttons.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ParentalGateTests {
    static readonly Vector2 Center = new Vector2(1024f, 768f);
    /// <summary>
    /// With orthographic size 5 the view is 10 units tall, so 153.6 pixels per unit fits a
    /// 1536-pixel-high screen whose middle row is the 768 used above; three units right of centre
    /// lands on the door placed at world x 3.
    /// </summary>
    static readonly Vector2 DoorPoint = new Vector2(1024f + 3f * 153.6f, 768f);

    // The title screen with a parents' button behind the calculator gate (13 + 7), the parents' panel it opens and a
    // door to the garage, as the scene holds them; the game booted to it.
    class Title {
        public ShowHidePanel button, panel, calculatorPanel;
        public ParentsOperations calculator;
        public Text output;
        public Button undo;
        public LoadSceneOnClick door;
        public Collider2D doorCollider;

        public Title(bool blockColliders = true, ParentsOperations.Operation[] operations = null) {
            Scenes.Start();
            Host.OnSceneLoad(CCScenesManager.SceneName_TitleScreen, scene => {
                var root = new GameObject("Title");
                root.SetActive(false);
                // The MainCamera tag is what lets Camera.main find this camera.
                var camera = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
                camera.orthographicSize = 5f;
                camera.transform.position = new Vector3(0f, 0f, -10f);
                Program.Child(root, "Car", typeof(Rigidbody2D)).AddComponent<WheelJointCarMovement>();

                var calc = Program.Child(root, "Calculator", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
                output = Program.Child(calc, "Output", typeof(RectTransform)).AddComponent<Text>();
                var numbers = Program.Child(calc, "Numbers", typeof(RectTransform));
                // These ten Text-bearing children are what the calculator labels; the first test
                // reads "0" on the first of them.
                for (int i = 0; i < 10; i++) Program.Child(numbers, "Number", typeof(RectTransform), typeof(Text)).AddComponent<Button>();
                undo = Program.Child(calc, "Undo", typeof(RectTransform)).AddComponent<Button>();
                calculator = calc.AddComponent<ParentsOperations>();
                // Private serialized fields are wired through Program.Set, taking the place of
                // inspector references.
                Program.Set(calculator, "outputText", output);
                Program.Set(calculator, "numbersParent", numbers.transform);
                Program.Set(calculator, "undoButton", undo);
                // A single default Operation gives the sum that the tests answer with 20, while an
                // empty array makes the calculator generate its own, as the third test checks.
                Program.Set(calculator, "possibleOperations", operations ?? new[] { new ParentsOperations.Operation() });
                calculator.logEvent = true;
                calculatorPanel = calc.AddComponent<ShowHidePanel>();
                calc.SetActive(false);

                var parents = Program.Child(root, "ParentsPanel", typeof(RectTransform), typeof(CanvasGroup));
                panel = parents.AddComponent<ShowHidePanel>();
                parents.SetActive(false);

                var buttonObject = Program.Child(root, "ParentsButton", typeof(BoxCollider2D), typeof(Canvas));
                button = buttonObject.AddComponent<ShowHidePanel>();
                button.setCalculationCanvas = true;
                button.panelToOpenOnGoodAnswer = panel;
                button.blockColliders = blockColliders;

                var doorObject = Program.Child(root, "GarageDoor", typeof(BoxCollider2D));
                doorObject.transform.position = new Vector3(3f, 0f, 0f);
                doorCollider = doorObject.GetComponent<Collider2D>();
                door = doorObject.AddComponent<LoadSceneOnClick>();
                door.sceneNameToLoad = CCScenesManager.SceneName_Garage;

                // The scene info gets the calculator plus both colliders and both canvas groups;
                // the first test finds the door collider disabled while the gate and then the
                // panel are open.
                var info = Program.Child(root, "CanvasSceneInfo").AddComponent<CanvasSceneInfo>();
                info.calculator = calculator;
                info.collidersToBlock = new[] { buttonObject.GetComponent<Collider2D>(), doorCollider };
                info.canvasThatBlock = new[] { calc.GetComponent<CanvasGroup>(), parents.GetComponent<CanvasGroup>() };
                root.SetActive(true);
            });
            Host.Run(7f);
        }

        /// <summary>
        /// The step while held and the step after release let the touch-began and touch-ended
        /// handlers each run in their own frame.
        /// </summary>
        public void Tap(Vector2 point) {
            Host.Touch(0, point);
            Host.Step();
            Host.Release(0);
            Host.Step();
        }

        /// <summary>
        /// Digits go to AddResultValue in the order given, so Type(2, 0) enters 20.
        /// </summary>
        public void Type(params int[] digits) { foreach (int d in digits) calculator.AddResultValue(d); }
    }

    [Fact]
    public void A_tap_opens_the_gate_and_the_right_answer_opens_the_parents_panel() {
        FirebaseAnalytics.Logged.Clear();
        var title = new Title();
        title.Tap(Center);
        // One second lets the gate's fade reach full alpha.
        Host.Run(1f);
        Assert.True(title.calculator.gameObject.activeSelf);
        Assert.Equal(1f, title.calculator.GetComponent<CanvasGroup>().alpha);
        Assert.Equal("13 + 7 = ? ", title.output.text);
        Assert.Equal("0", title.calculator.transform.Find("Numbers").GetChild(0).GetComponent<Text>().text);
        Assert.False(title.doorCollider.enabled);

        title.Type(2, 0);
        // The 2.2 s covers the gate closing and the parents' panel fading in, and the door stays
        // blocked all the while.
        Host.Run(2.2f);
        Assert.True(title.panel.gameObject.activeSelf);
        Assert.Equal(1f, title.panel.GetComponent<CanvasGroup>().alpha);
        Assert.False(title.calculator.gameObject.activeSelf);
        Assert.False(title.doorCollider.enabled);
        Assert.Contains(FirebaseAnalytics.Logged, e => e.name == "Calculator");
    }

    [Fact]
    public void Two_wrong_digits_reset_the_answer_and_undo_drops_the_last_one() {
        var title = new Title();
        title.Tap(Center);
        Host.Run(1f);
        // After 3 and 5 the prompt is back to "?". A 2 is shown and undo clears it, and after 0
        // then 2 only the 2 remains, so the answer is incomplete and the gate stays open.
        title.Type(3, 5);
        Assert.Equal("13 + 7 = ? ", title.output.text);
        title.Type(2);
        Assert.Equal("13 + 7 = 2 ", title.output.text);
        title.undo.onClick.Invoke();
        Assert.Equal("13 + 7 = ? ", title.output.text);
        title.Type(0, 2);
        Assert.Equal("13 + 7 = 2 ", title.output.text);
        Host.Run(2f);
        Assert.False(title.panel.gameObject.activeSelf);
        Assert.True(title.calculator.gameObject.activeSelf);
    }

    [Fact]
    public void Without_a_list_the_gate_makes_an_operation_in_its_ranges() {
        var title = new Title(operations: new ParentsOperations.Operation[0]);
        title.Tap(Center);
        Host.Run(1f);
        // The text reads "a op b = ? ", so splitting on spaces puts the operands at 0 and 2 and
        // the sign at 1.
        var parts = title.output.text.Split(' ');
        int a = int.Parse(parts[0]), b = int.Parse(parts[2]);
        Assert.InRange(a, 20, 40);
        // Since b is at most a - 10 and a is at least 20, every result has two digits: a
        // difference is at least 10, e.g. 30 - 20 = 10 typed as 1 then 0, and a sum lies between
        // 25 and 70.
        Assert.InRange(b, 5, a - 10);
        int result = parts[1] == "-" ? a - b : a + b;
        title.Type(result / 10, result % 10);
        Host.Run(2.2f);
        Assert.True(title.panel.gameObject.activeSelf);
    }

    [Fact]
    public void The_right_answer_can_buy_the_full_version_but_the_unpaid_store_unlocks_nothing() {
        var title = new Title();
        // Opening the gate this way, rather than by a tap, is what turns the right answer into a
        // purchase attempt below.
        title.button.ShowCalculatorAndSetItToBuyGame();
        Host.Run(1f);
        Assert.Equal(1, title.calculator.GetComponent<Canvas>().sortingOrder);
        title.Type(2, 0);
        Host.Run(1.1f);
        // Without PaidStore installed the purchase fails, so the premium flag stays 0 and both
        // panels close.
        Assert.Contains(Scenes.Log, l => l.StartsWith("OnPurchaseFailed"));
        Assert.Equal(0, PlayerPrefs.GetInt(CompleteProject.Purchaser.kPremiumUser));
        Assert.False(title.calculator.gameObject.activeSelf);
        Assert.False(title.panel.gameObject.activeSelf);
    }

    [Fact]
    public void The_right_answer_can_open_the_other_game_store_page() {
        var title = new Title();
        // Set directly, the action makes the right answer open a store page address instead of the
        // parents' panel.
        title.button.onGoodAnswerAction = ParentsOperations.GoodAnswerAction.BuyTomGame;
        title.Tap(Center);
        Host.Run(1f);
        title.Type(2, 0);
        Assert.Contains(Host.OpenedUrls, u => u.StartsWith("https://play.google.com/store/apps/details?id=com.pritanex.games.tomthetowtruck&"));
    }

    [Fact]
    public void A_tap_on_a_door_behind_the_open_gate_loads_nothing() {
        // With blockColliders false the door collider stays enabled while the gate is open, yet a
        // tap on it must start no fade; once the gate is hidden and has faded, the same tap starts
        // the scene change.
        var title = new Title(blockColliders: false);
        title.Tap(Center);
        Host.Run(1f);
        Assert.True(title.doorCollider.enabled);
        title.Tap(DoorPoint);
        Host.Run(0.5f);
        Assert.False(CCScenesManager.Instance.isFading);

        title.button.HideCalculator();
        Host.Run(1.1f);
        title.Tap(DoorPoint);
        Host.Run(0.5f);
        Assert.True(CCScenesManager.Instance.isFading);
    }

    [Fact]
    public void Hiding_the_gate_and_the_parents_panel_together_frees_the_door() {
        var title = new Title(blockColliders: false);
        title.Tap(Center);
        title.button.ShowPanel(title.panel.GetComponent<CanvasGroup>());
        Host.Run(1.1f);
        // Both are hidden in the same frame, and the door starting a fade afterwards shows that
        // neither left it blocked.
        title.button.HideCalculator();
        title.button.HidePanel(title.panel.GetComponent<CanvasGroup>());
        Host.Run(1.1f);
        Assert.False(title.calculator.gameObject.activeSelf);
        Assert.False(title.panel.gameObject.activeSelf);
        title.Tap(DoorPoint);
        Host.Run(0.5f);
        Assert.True(CCScenesManager.Instance.isFading);
    }
}
