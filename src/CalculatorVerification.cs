/*
 * Parental gate showing "a + b = ?" or "a - b = ?", where the adult enters the answer one digit at
 * a time. Each digit or undo redraws the line and checks it. A correct answer closes the panel,
 * logs the event and fires the good-answer callback. Two or more wrong digits fire the bad-answer
 * callback, shake the panel with the buttons disabled, and reset the answer to "?". A new
 * operation is picked each time the gate is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ELLEDEX;
using System;
using Constants = ELLEDEX.Constants;

public class CalculatorVerification : ParentsVerification
{
    [SerializeField] Text outputText;
    [SerializeField] RectTransform numbersParent;
    [SerializeField] Button undoButton;
    [Header("Operation")]
    [SerializeField] bool autoGenerate = false;
    [SerializeField] Operation[] possibleOperations;
    Operation chosenOperation;

    Button[] numberButtons;

    /// <summary>
    /// Holds the digits typed so far. The value "?" means nothing has been entered yet.
    /// </summary>
    string currentOutputString = string.Empty;

    public override bool IsGoodAnswer(int result)
    {
        return chosenOperation.Result.Equals(result);
    }

    void RedrawAndCheckResult()
    {
        char operatorChar = '+';
        switch (chosenOperation.operationType)
        {
            case Operation.OperationType.Sum:
            default:
                operatorChar = '+';
                break;
            case Operation.OperationType.Substract:
                operatorChar = '-';
                break;
        }

        outputText.text = string.Format("{0} {1} {2} = {3} ", chosenOperation.firstValue.ToString(), operatorChar, chosenOperation.secondValue.ToString(), currentOutputString);
        // With 13 + 7, typing "2" only waits. Typing "20" then passes. Typing "35" fails because
        // it has two digits and is wrong. A single wrong digit is never rejected on its own, and
        // only a result of 0–9 can pass with one digit.
        if (currentOutputString.Length > 0 && currentOutputString.Equals("?") == false && IsGoodAnswer(int.Parse(currentOutputString)))
        {
            if (SoundManager.Settings)
            {
                SoundManager.PlaySound(SoundManager.Settings.CalculatorOnGoodAnswerSound);
            }

            Close();
            GAManager.LogCalculatorEvent("goodanswer");
            OnGoodAnswerCallback();
        }
        else if (currentOutputString.Length >= 2)
        {
            GAManager.LogCalculatorEvent("badanswer");
            if (OnBadAnwerCallback != null)
                OnBadAnwerCallback();

            outputText.text = string.Format("{0} {1} {2} = {3} ", chosenOperation.firstValue.ToString(), operatorChar, chosenOperation.secondValue.ToString(), currentOutputString);
            SetButtonsInteractable(false);
            // Resetting the answer before the shake tween ends means the redraw in its completion
            // callback shows "?" again.
            currentOutputString = "?";

            // While the panel scales down to 90% and back, the buttons stay disabled. This blocks
            // input until the callback re-enables them.
            Tween.Launch(LeanTween.scale(mainPanel, mainPanel.localScale * 0.9f, 0.1f).setLoopPingPong(2).setEaseInOutSine(), () =>
            {
                SetButtonsInteractable(true);
                outputText.text = string.Format("{0} {1} {2} = {3} ", chosenOperation.firstValue.ToString(), operatorChar, chosenOperation.secondValue.ToString(), currentOutputString);

            });
            Tween.Launch(LeanTween.rotate(mainPanel, Constants.Vectors.One * 3, 0.05f).setLoopPingPong(3).setEaseInOutBounce());
            if (SoundManager.Settings)
            {
                SoundManager.PlayRandomSound(SoundManager.Settings.CalculatorErrorSounds,false);
            }
        }
    }

    void Start()
    {
        // Collects every Button under mainPanel, not just the digit buttons, so the undo and other
        // buttons are also disabled during the shake.
        numberButtons = mainPanel.GetComponentsInChildren<Button>();
        //Adding números y animación

        for (int i = 0; i < numbersParent.childCount; i++)
        {
            try
            {
                // Child i of numbersParent is labelled with the digit i, so the order of the
                // children sets the digits 0–9.
                numbersParent.GetChild(i).GetComponentInChildren<Text>().text = i.ToString();
            }
            catch { Debug.LogError("Make sure that numbersParent childs have all a Text component and a button component"); }


            var button = numbersParent.GetChild(i).GetComponent<Button>();
            if (button)
            {
                // The click listener added here only spins the button. The digit itself reaches
                // the gate through AddResultValue.
                button.onClick.AddListener(() =>
                {
                    Tween.Launch(LeanTween.rotateAround(button.GetComponent<RectTransform>(), Vector3.forward, 360, 0.5f).setEaseInOutSine());
                });
            }
        }

        undoButton.onClick.AddListener(UndoLastValue);

        // Unity calls OnEnable before Start on first activation, so the operation picked there is
        // replaced here.
        ChooseNewOperation();
        currentOutputString = "?";
        RedrawAndCheckResult();
    }

    void OnEnable()
    {
        ChooseNewOperation();
        currentOutputString = "?";
        RedrawAndCheckResult();
    }

    public void AddResultValue(int value)
    {
        if (currentOutputString.Length >= 3)
        {
            return;
        }

        // Pitch is 0.6 for digit 0 and 0.1 + 0.05 × digit otherwise, so digit 9 plays at 0.55.
        if (SoundManager.Settings)
            SoundManager.PlaySound(SoundManager.Settings.CalculatorNumberClickedSound).SetPitch(value == 0 ? 0.6f : (0.1f + value * 0.05f));

        // A leading "0" or the "?" placeholder is replaced by the new digit instead of being added
        // to. Typing "0" then "5" therefore gives "5".
        currentOutputString = (currentOutputString.Equals("0") || currentOutputString.Equals("?")) ? value.ToString() : currentOutputString + value.ToString();
        RedrawAndCheckResult();
    }

    public void UndoLastValue()
    {
        // A single digit, or "?" itself, goes back to "?". Longer input drops its last digit, so
        // "23" becomes "2".
        if (currentOutputString.Length <= 1)
        {
            currentOutputString = "?";
        }
        else
        {
            Debug.Log("before:" + currentOutputString);
            currentOutputString = currentOutputString.Remove(currentOutputString.Length - 1, 1);
            Debug.Log("After:" + currentOutputString);
        }

        if (SoundManager.Settings)
        {
            SoundManager.PlaySound(SoundManager.Settings.CalculatorUndoSound);
        }

        RedrawAndCheckResult();
    }

    void ChooseNewOperation()
    {
        // When autoGenerate is on, or the list is empty, a random operation is generated.
        // Otherwise an entry from possibleOperations is used as set in the inspector.
        if(autoGenerate || possibleOperations.Length <= 0)
        {
            chosenOperation = new Operation();
            chosenOperation.SetValues();
        }
        else
        {
            chosenOperation = possibleOperations[DataManager.GetRandomRange(0, possibleOperations.Length)];
        }
    }

    void SetButtonsInteractable(bool interactable)
    {
        for (int j = 0; j < numberButtons.Length; j++)
        {
            numberButtons[j].interactable = interactable;
        }
    }

    [Serializable]
    public class Operation
    {
        public enum OperationType { Sum, Substract }
        public OperationType operationType = OperationType.Sum;

        public int firstValue = 13;
        public int secondValue = 7;

        public int Result
        {
            get
            {
                switch (operationType)
                {
                    case OperationType.Sum:
                    default:
                        // Any value outside the enum falls through to the default branches here
                        // and in RedrawAndCheckResult, and is treated as a sum.
                        return firstValue + secondValue;
                    case OperationType.Substract:
                        return firstValue - secondValue;
                }
            }
        }

        public void SetValues()
        {
            firstValue = DataManager.GetRandomRange(20, 41);
            // secondValue's upper bound of firstValue - 9 keeps it below firstValue, so a
            // subtraction result stays positive.
            secondValue = DataManager.GetRandomRange(5, firstValue - 9);
            operationType = (OperationType)DataManager.GetRandomRange(0, 2);
        }
    }
}
