/*
 * Shows a random two-operand sum or difference and unlocks an action only when the typed answer is
 * correct. Digit buttons feed AddResultValue, and the undo button removes digits. Each change
 * rebuilds the equation text and checks the answer through RedrawOutputTextAndCheckResult. A
 * correct answer runs OnGoodAnswer, which opens a panel, starts the full-product purchase or opens
 * a store link, then can log an analytics event and hide the panels.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Firebase.Analytics;
using UnityEngine.Events;
using ELLEDEX;

public class ParentsOperations : MonoBehaviour {
    [System.Serializable]
    public class Operation
    {
        public enum OperationType
        {
            Sum,Substract
        }
        public OperationType operationType;
        public int firstValue = 13;
        public int secondValue = 7;

        public int Result
        {
            get
            {
                switch(operationType){ 
                    // Any unlisted type falls through to Sum.
                    default:
                    case OperationType.Sum:
                        return firstValue + secondValue;
                    case OperationType.Substract:
                        return firstValue - secondValue;
                }
            }
        }

        public void SetValues()
        {
            // firstValue is 20–40 and secondValue is 5–(firstValue−10), because the upper bound of
            // Random.Range(int,int) is exclusive. For example, 20 gives 5–10. Sums are therefore
            // 25–70 and differences 10–35, so every generated answer has exactly two digits, which
            // the reset rule in RedrawOutputTextAndCheckResult relies on.
            firstValue = UnityEngine.Random.Range(20, 41);
            secondValue = UnityEngine.Random.Range(5, firstValue - 9);
            operationType = (OperationType)UnityEngine.Random.Range(0,2);
        }

    }
    [Header("References")]
    [SerializeField]
    Text outputText;
    [SerializeField]
    RectTransform numbersParent;
    [SerializeField]
    Button undoButton;

    [Header("Operation")]
    [SerializeField]
    bool autoGenerate = false;
    [SerializeField]
    Operation[] possibleOperations;
    Operation chosenOperation;
    [Header("On good answer")]

    public GoodAnswerAction onGoodAnswerAction = GoodAnswerAction.OpenPanel;
    bool closeCanvas = false;

    public ShowHidePanel panelToOpen = null;

    [Header("Firebase Logs")]
    public bool logEvent = false;
    public ScreenType screenType;
    public string eventName = string.Empty;
    public string titleScreenName = "Title_screen";

    public enum GoodAnswerAction{
        OpenPanel, BuyProduct,BuyTomGame

    }

    // Use this for initialization
    void Start () {
        for(int i = 0; i < numbersParent.childCount; i++)
        {
            try
            {
                // Labels each child with its index, so the children are expected in order 0, 1, 2
                // and so on.
                numbersParent.GetChild(i).GetComponentInChildren<Text>().text = i.ToString();
            }
            catch
            {
                Debug.LogError("Make sure that numbersParent childs have all a Text component and a button component");
            }
        }
        undoButton.onClick.AddListener(UndoLastValue);
        ChooseNewOperation();
        currentOutputString = "?";
        RedrawOutputTextAndCheckResult();
    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, so the operation chosen here is replaced
        // by the one Start picks.
        ChooseNewOperation();
        currentOutputString = "?"; 
        RedrawOutputTextAndCheckResult();
    }

    public void SetCalculatorAction(GoodAnswerAction onGoodAnswerAction, ShowHidePanel panelToOpen)
    {
        this.onGoodAnswerAction = onGoodAnswerAction;
        if (panelToOpen != null)
        {
            // A null panel keeps the previously assigned one.
            this.panelToOpen = panelToOpen;
        }
    }

    private void ChooseNewOperation()
    {
        if (autoGenerate || possibleOperations.Length <= 0)
        {
            chosenOperation = new Operation();
            chosenOperation.SetValues();
            
        }
        else
        {
            // An entry from the array is used as it stands; a configured operation may give a
            // one-digit or three-digit answer.
            chosenOperation = possibleOperations[UnityEngine.Random.Range(0, possibleOperations.Length)];
        }
    }



    string currentOutputString = string.Empty;
    void RedrawOutputTextAndCheckResult() 
    {
        char operationChar = '+';
        switch (chosenOperation.operationType) { 
            default:
            case Operation.OperationType.Sum:
            operationChar = '+';
                break;
            case Operation.OperationType.Substract:
            operationChar = '-';
                break;
        }

        outputText.text = string.Format("{0} {1} {2} = {3} ",chosenOperation.firstValue.ToString(), operationChar, chosenOperation.secondValue.ToString(),currentOutputString);

        // With 25 + 13: typing 3 gives "3", which is wrong but short and kept; typing 8 then gives
        // "38", which matches. Typing 4 then 1 gives "41", which is wrong at two characters and is
        // reset to "?".
        if(currentOutputString.Length>0 && !currentOutputString.Equals("?") && IsGoodResult(int.Parse(currentOutputString)))
        {
            Debug.Log("GOOD ANSWER");
            OnGoodAnswer();
        }else if(currentOutputString.Length >= 2)
        {
            currentOutputString = "?";
            outputText.text = string.Format("{0} {1} {2} = {3} ", chosenOperation.firstValue.ToString(), operationChar, chosenOperation.secondValue.ToString(), currentOutputString);
        }
    }

    public void OnGoodAnswer(){

        switch (onGoodAnswerAction) {
            case GoodAnswerAction.OpenPanel:
                closeCanvas = false;
                Debug.Log(panelToOpen);
                // The shown panel gets a delegate that hides this calculator's own panel.
                panelToOpen.ShowPanel(panelToOpen.GetComponent<CanvasGroup>(), delegate{GetComponent<ShowHidePanel>().HidePanel(GetComponent<CanvasGroup>());});
                break;
            case GoodAnswerAction.BuyProduct:
                closeCanvas = true;
                try
                {
                    Debug.Log("tyring buy");
                    FindObjectOfType<CompleteProject.Purchaser>().BuyFullProduct();
                }
                catch {
                    Debug.Log("catching buy, that is actually not weelll implemented!!!!");
                    GameObject purchaser = new GameObject("purchaser");
                    purchaser.AddComponent<CompleteProject.Purchaser>().BuyFullProduct();
                }
                break;
            case GoodAnswerAction.BuyTomGame:
                closeCanvas = true;
                FindObjectOfType<ShowHidePanel>().OpenURL("https://play.google.com/store/apps/details?id=com.pritanex.games.tomthetowtruck&referrer=utm_source%3DRoadworks%26utm_medium%3DOtherGames%26utm_term%3DApp%26utm_content%3DTomtheTowTruck%26utm_campaign%3DOtherGames");
                    break;
        }

        if (logEvent)
        {
            // The event name is the GameObject's name, not eventName.
            FirebaseAnalytics.LogEvent(this.name);
        }

        

        if (closeCanvas)
        {
            try
            {
                GetComponent<ShowHidePanel>().HidePanel(GetComponent<CanvasGroup>());
                if (panelToOpen != null)
                {
                    panelToOpen.GetComponent<ShowHidePanel>().HidePanel(panelToOpen.GetComponent<CanvasGroup>());
                }
            }
            catch
            {
                FindObjectOfType<ShowHidePanel>().HidePanel(GetComponent<CanvasGroup>());
                if (panelToOpen != null)
                {
                    FindObjectOfType<ShowHidePanel>().HidePanel(panelToOpen.GetComponent<CanvasGroup>());
                }
            }
        }
    }

    public bool IsGoodResult(int result){
        return chosenOperation.Result.Equals(result);
    }

    public void AddResultValue(int value){


        if (currentOutputString.Length >= 3)
        {
            return;
        }

        // A lone "0" or the "?" placeholder is replaced rather than appended to, so leading zeros
        // are dropped.
        currentOutputString = (currentOutputString.Equals("0") || currentOutputString.Equals("?")) ? value.ToString() : currentOutputString + value.ToString();

        RedrawOutputTextAndCheckResult();
    }

    public void UndoLastValue(){
        // "?" also has length 1, so undo on an empty answer keeps "?".
        if(currentOutputString.Length <= 1)
        {
            currentOutputString = "?";
        }
        else
        {
            Debug.Log("before:" + currentOutputString);
            currentOutputString = currentOutputString.Remove(currentOutputString.Length - 1, 1);
            Debug.Log("After:" + currentOutputString);
        }
        RedrawOutputTextAndCheckResult();
    }
}
